/*
 * Checks how DeserializationOptions choose between skipping and throwing. The cases are a
 * className that is incompatible, unknown, or not a handler class. It also checks the value
 * semantics of the options objects through SimpleEqualsAndHashcode. PenXml writes a Pen whose Pet
 * carries a chosen className, so a test can vary only that name and still watch Count being read.
 */
using System;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class Pen
	{
		public Animal Pet { get; set; }
		public int Count { get; set; }
	}

	public class Forced
	{
		/// <summary>
		/// typeof(string) is not a handler class. The test below expects Default to ignore this and
		/// Debug to throw.
		/// </summary>
		[AutoSerializeForceHandler(typeof(string))]
		public string Text { get; set; }
	}

	public class Tagged
	{
		[SimpleEqualsAndHashcode]
		public List<string> Tags { get; set; }
	}

	public class OptionTests
	{
		private static string PenXml(string petClassName)
		{
			return string.Format("<Pen className=\"{0}\"><Pet className=\"{1}\"><Name>rex</Name></Pet><Count>2</Count></Pen>", typeof(Pen).AssemblyQualifiedName, petClassName);
		}

		[Fact]
		public void AnIncompatibleClassnameIsSkippedByDefaultAndThrownInDebug()
		{
			string xml = PenXml(typeof(Person).AssemblyQualifiedName);

			// Default drops a Pet whose class is not an Animal but keeps reading the siblings, so
			// Count is still 2. Debug turns the same case into an exception.
			Pen back = (Pen)AutoXmlSerializer.Deserialize(xml, DeserializationOptions.Default);
			Assert.Null(back.Pet);
			Assert.Equal(2, back.Count);
			Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.Deserialize(xml, DeserializationOptions.Debug));

			string animal = AutoXmlSerializer.Serialize(new Animal { Name = "rex" }).OuterXml;
			// At the root, an incompatible class gives a null result under Default.
			Assert.Null(AutoXmlSerializer.Deserialize<Person>(animal, DeserializationOptions.Default));
			Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.Deserialize<Person>(animal, DeserializationOptions.Debug));
			// Debug refuses to read into the interface IComparable.
			Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.Deserialize(typeof(IComparable), "<x>1</x>", DeserializationOptions.Debug));
		}

		[Fact]
		public void AnUnknownClassIsSkippedOnlyWhenNothingIsThrown()
		{
			string xml = PenXml("No.Such.Animal, No.Such.Assembly");

			// Only freshly constructed options skip a class that cannot be found. Default lets the
			// lookup fail with a plain Exception, and Debug raises AutoSerializerException.
			Pen back = (Pen)AutoXmlSerializer.Deserialize(xml, new DeserializationOptions());
			Assert.Null(back.Pet);
			Assert.Equal(2, back.Count);
			Exception e = Assert.Throws<Exception>(() => AutoXmlSerializer.Deserialize(xml, DeserializationOptions.Default));
			Assert.StartsWith("Could not find type", e.Message);
			Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.Deserialize(xml, DeserializationOptions.Debug));
		}

		[Fact]
		public void AForcedHandlerThatIsNoHandlerIsSkippedByDefaultAndThrownInDebug()
		{
			string xml = AutoXmlSerializer.Serialize(new Forced { Text = "kept" }).OuterXml;

			Assert.Equal("kept", ((Forced)AutoXmlSerializer.Deserialize(xml, DeserializationOptions.Default)).Text);
			Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.Deserialize(xml, DeserializationOptions.Debug));
		}

		[Fact]
		public void OptionsCompareCloneAndCopyByValue()
		{
			Assert.Equal(SerializationOptions.Default, SerializationOptions.Default);
			Assert.Equal(SerializationOptions.Default.GetHashCode(), SerializationOptions.Default.GetHashCode());
			Assert.NotEqual(SerializationOptions.Default, SerializationOptions.Verbose);
			Assert.NotEqual(SerializationOptions.Default.GetHashCode(), SerializationOptions.Clean.GetHashCode());
			Assert.Equal(DeserializationOptions.Debug, DeserializationOptions.Debug.Clone());
			Assert.NotEqual(DeserializationOptions.Default, DeserializationOptions.Debug);
			// Default serialization and deserialization options do not compare equal, even though
			// both are defaults.
			Assert.NotEqual((object)SerializationOptions.Default, DeserializationOptions.Default);

			SerializationOptions verbose = SerializationOptions.Verbose;
			// Clone, SimpleEqualsAndHashcode.Clone and CloneByConstructor each give an object
			// equal to the source. Clone's result is a separate instance.
			object clone = verbose.Clone();
			Assert.NotSame(verbose, clone);
			Assert.Equal(verbose, clone);
			Assert.Equal(verbose, SimpleEqualsAndHashcode.Clone(verbose));
			Assert.Equal(verbose, SimpleEqualsAndHashcode.CloneByConstructor(verbose));

			SerializationOptions target = SerializationOptions.Clean;
			// Copy writes the source's values into the target and returns that same target object.
			Assert.Same(target, SimpleEqualsAndHashcode.Copy(target, verbose));
			Assert.Equal(verbose, target);
			Assert.True(SimpleEqualsAndHashcode.Equals(null, null));
			Assert.False(SimpleEqualsAndHashcode.Equals(verbose, null));
			// CloneByConstructor refuses an Animal with a plain Exception.
			Assert.Throws<Exception>(() => SimpleEqualsAndHashcode.CloneByConstructor(new Animal()));
		}

		[Fact]
		public void EqualListsGiveEqualHashCodes()
		{
			// The two lists are distinct objects with the same items. Equality and hash codes must
			// follow list contents, not the list references.
			Tagged first = new Tagged { Tags = new List<string> { "a", "b" } };
			Tagged second = new Tagged { Tags = new List<string> { "a", "b" } };

			Assert.True(SimpleEqualsAndHashcode.Equals(first, second));
			Assert.Equal(SimpleEqualsAndHashcode.GetHashCode(first), SimpleEqualsAndHashcode.GetHashCode(second));
		}

		[Fact]
		public void TypeAssertionExceptionNamesBothTypes()
		{
			Exception inner = new Exception();

			// The message uses short type names, expected first and actual second. A null expected
			// type throws ArgumentNullException.
			Assert.Equal("Expected Int32, got String", TypeAssertionException.Create(typeof(int), typeof(string)).Message);
			Assert.Same(inner, TypeAssertionException.Create(typeof(int), typeof(string), inner).InnerException);
			Assert.Throws<ArgumentNullException>(() => TypeAssertionException.Create(null, typeof(string)));
		}
	}
}
