/*
 * Round-trips a Person with a nested friend through each public read path: from text, from an
 * XmlDocument, into a given type, through the streaming reader, and from a saved file. It also
 * checks root naming, Clean output, and which inputs are refused with which exceptions. The
 * assembly attribute keeps test classes that change that shared state from running at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Xunit;

// The serializer's handler registry, remaps and default options are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class Person
	{
		public string Name { get; set; }
		public int Age { get; set; }
		public List<string> Tags { get; set; }
		public Person Friend { get; set; }
	}

	public class RoundTripTests
	{
		private static Person Ada()
		{
			return new Person { Name = "Ada", Age = 36, Tags = new List<string> { "a", "b" }, Friend = new Person { Name = "Charles", Age = 42 } };
		}

		private static void AssertAda(Person back)
		{
			Assert.Equal("Ada", back.Name);
			Assert.Equal(36, back.Age);
			Assert.Equal(new[] { "a", "b" }, back.Tags);
			Assert.Equal("Charles", back.Friend.Name);
			Assert.Equal(42, back.Friend.Age);
			// The friend had no Tags, so a null list must come back null, not empty.
			Assert.Null(back.Friend.Tags);
		}

		[Fact]
		public void SerializeThenDeserializeGivesAnEqualObject()
		{
			XmlDocument xd = AutoXmlSerializer.Serialize(Ada());

			Assert.Equal("Person", xd.DocumentElement.Name);
			AssertAda((Person)AutoXmlSerializer.Deserialize(xd.OuterXml));
			AssertAda((Person)AutoXmlSerializer.Deserialize(xd));
		}

		[Fact]
		public void SerializeNamesTheRootAndFollowsTheOptions()
		{
			XmlDocument xd = AutoXmlSerializer.Serialize(Ada(), "Someone", SerializationOptions.Clean);

			Assert.Equal("Someone", xd.DocumentElement.Name);
			Assert.Null(xd.DocumentElement.Attributes["className"]);
			Assert.Equal("Ada", xd.DocumentElement["Name"].InnerText);
			// Serializing null gives an empty document, with no root element under the given name.
			Assert.Equal(new XmlDocument().OuterXml, AutoXmlSerializer.Serialize(null, "Nothing").OuterXml);
		}

		[Fact]
		public void DeserializeIntoAGivenTypeNeedsNoClassname()
		{
			// Clean writes no className, so each read here must be told the type.
			XmlDocument xd = AutoXmlSerializer.Serialize(Ada(), SerializationOptions.Clean);

			AssertAda(AutoXmlSerializer.Deserialize<Person>(xd.OuterXml));
			AssertAda((Person)AutoXmlSerializer.Deserialize(typeof(Person), xd));
			AssertAda(AutoXmlSerializer.DeserializeStreaming<Person>(xd.OuterXml));
		}

		[Fact]
		public void DeserializeStreamingReadsThroughAnXmlReader()
		{
			// A declaration and a comment come before the root, and the streaming reader must skip
			// them.
			string xml = "<?xml version=\"1.0\"?><!-- comment -->\n" + AutoXmlSerializer.Serialize(Ada()).OuterXml;

			AssertAda((Person)AutoXmlSerializer.DeserializeStreaming(xml));

			// An empty Name element reads as null in the streaming reader, while Age after it is
			// still read.
			Person empty = (Person)AutoXmlSerializer.DeserializeStreaming(string.Format("<Person className=\"{0}\"><Name /><Age>36</Age></Person>", typeof(Person).AssemblyQualifiedName));
			Assert.Null(empty.Name);
			Assert.Equal(36, empty.Age);
		}

		[Fact]
		public void DeserializeFileReadsWhatWasWritten()
		{
			string file = Path.GetTempFileName();
			try
			{
				AutoXmlSerializer.Serialize(Ada()).Save(file);

				AssertAda((Person)AutoXmlSerializer.DeserializeFile(file));
				AssertAda((Person)AutoXmlSerializer.DeserializeFileStreaming(file));
				AssertAda(AutoXmlSerializer.DeserializeFile<Person>(file));
				AssertAda(AutoXmlSerializer.DeserializeFileStreaming<Person>(file));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void BadInputIsRefused()
		{
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
			string xml = AutoXmlSerializer.Serialize(Ada()).OuterXml;

			// An empty string is refused as a null argument rather than parsed.
			Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.Deserialize(""));
			Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.DeserializeStreaming(""));
			Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.Deserialize((Type)null, xml));
			// The null type is checked before the file, so the missing path does not raise
			// FileNotFoundException here.
			Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.DeserializeFile((Type)null, missing));
			Assert.Throws<FileNotFoundException>(() => AutoXmlSerializer.DeserializeFile(missing));
			Assert.Throws<FileNotFoundException>(() => AutoXmlSerializer.DeserializeFileStreaming(missing));
			// XML without a className read without a given type has no class to build. Both
			// readers report this as ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.Deserialize("<Person><Name>Ada</Name></Person>"));
			Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.DeserializeStreaming("<Person><Name>Ada</Name></Person>"));
		}
	}
}
