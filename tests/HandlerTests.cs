/*
 * Round-trips one value for each built-in handler, both as the document root and inside an
 * object-typed property, through both the DOM reader and the streaming reader. AssertSame compares
 * the results by content and also requires the exact runtime type back. A second test covers typed
 * properties: nullables, null list and dictionary entries, byte arrays and subclasses held in
 * base-typed properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public enum Shade { Light, Dark }

	/// <summary>
	/// Value is typed object, so each value stored in it must carry its runtime class in the XML
	/// for the reader to restore it.
	/// </summary>
	public class Holder
	{
		public object Value { get; set; }
	}

	public class Typed
	{
		public int? Some { get; set; }
		public int? None { get; set; }
		public byte[] Bytes { get; set; }
		public Animal Pet { get; set; }
		public List<Animal> Animals { get; set; }
		public Dictionary<Shade, Animal> ByShade { get; set; }
	}

	public class HandlerTests
	{
		private static XmlDocument Doc(string xml)
		{
			XmlDocument xd = new XmlDocument();
			xd.LoadXml(xml);
			return xd;
		}

		/// <summary>
		/// Integral values sit at or near the limits of their widths. 0.1 + 0.2 is not exactly 0.3,
		/// so the double must come back with the same bits. The string holds characters that XML
		/// must escape.
		/// </summary>
		public static IEnumerable<object[]> Values()
		{
			// Two pushes per stack mean a reversed order after reading would fail the
			// element-by-element comparison.
			Stack stack = new Stack();
			stack.Push("bottom");
			stack.Push("top");
			Stack<int> genericStack = new Stack<int>();
			genericStack.Push(1);
			genericStack.Push(2);
			Hashtable table = new Hashtable();
			table["k"] = 1;
			SortedList sorted = new SortedList();
			sorted["a"] = "x";
			sorted["b"] = 2;
			// The null entry checks that a null collection stored as a generic dictionary value
			// survives.
			Dictionary<string, List<int>> dictionary = new Dictionary<string, List<int>>();
			dictionary["a"] = new List<int> { 1, 2 };
			dictionary["b"] = null;
			return new List<object[]>
			{
				new object[] { true },
				new object[] { (byte)200 },
				new object[] { (sbyte)-100 },
				new object[] { (short)-30000 },
				new object[] { (ushort)60000 },
				new object[] { -2000000000 },
				new object[] { 4000000000u },
				new object[] { -9000000000000000000L },
				new object[] { 18000000000000000000UL },
				new object[] { 'x' },
				new object[] { 1.5f },
				new object[] { 0.1 + 0.2 },
				new object[] { "text <&>" },
				new object[] { Shade.Dark },
				new object[] { new Guid("0f8fad5b-d9cb-469f-a165-70867728950e") },
				new object[] { new DateTime(2020, 2, 29, 13, 14, 15, 16) },
				new object[] { new TimeSpan(1, 2, 3, 4, 5) },
				new object[] { new int[] { 1, 2, 3 } },
				new object[] { new byte[] { 0, 1, 254, 255 } },
				new object[] { new object[] { "a", null, 3, new int[] { 4 } } },
				new object[] { new ArrayList { "a", null, 2, Shade.Light } },
				new object[] { new Queue(new object[] { "first", "second" }) },
				new object[] { stack },
				new object[] { table },
				new object[] { sorted },
				new object[] { new DictionaryEntry("key", 5) },
				new object[] { new List<string> { "a", null, "c" } },
				new object[] { new List<object> { 1, "two", new List<int> { 3 } } },
				new object[] { new Queue<string>(new string[] { "first", "second" }) },
				new object[] { genericStack },
				new object[] { dictionary },
				new object[] { new KeyValuePair<string, int>("k", 3) },
				new object[] { Color.FromArgb(10, 20, 30, 40) },
				new object[] { new Rectangle(1, 2, 3, 4) },
				new object[] { new FileInfo("/tmp/some file.txt") },
				new object[] { Doc("<root a=\"1\"><child>text</child></root>") },
			};
		}

		/// <summary>
		/// Compares by content where Equals alone would fail. XML is compared by its text and files
		/// by full path. Dictionaries are compared by key lookup, other sequences element by
		/// element, and everything else by Equals. For a non-null expected value the restored
		/// object must also have exactly the same runtime type.
		/// </summary>
		private static void AssertSame(object expected, object actual)
		{
			if (expected is XmlDocument)
			{
				Assert.Equal(((XmlDocument)expected).OuterXml, ((XmlDocument)actual).OuterXml);
			}
			else if (expected is FileInfo)
			{
				Assert.Equal(((FileInfo)expected).FullName, ((FileInfo)actual).FullName);
			}
			else if (expected is IDictionary)
			{
				IDictionary e = (IDictionary)expected, a = (IDictionary)actual;
				Assert.Equal(e.Count, a.Count);
				foreach (DictionaryEntry entry in e)
				{
					// Looking up by key means the enumeration order of Hashtable or Dictionary
					// does not matter.
					AssertSame(entry.Value, a[entry.Key]);
				}
			}
			else if (expected is IEnumerable && !(expected is string))
			{
				List<object> e = new List<object>(), a = new List<object>();
				foreach (object o in (IEnumerable)expected) e.Add(o);
				foreach (object o in (IEnumerable)actual) a.Add(o);
				Assert.Equal(e.Count, a.Count);
				for (int i = 0; i < e.Count; i++)
				{
					AssertSame(e[i], a[i]);
				}
			}
			else
			{
				Assert.Equal(expected, actual);
			}
			if (expected != null)
			{
				Assert.IsType(expected.GetType(), actual);
			}
		}

		[Theory]
		[MemberData(nameof(Values))]
		public void BuiltInHandlersRoundTrip(object value)
		{
			// Each value is checked four ways: as the root through both readers, and as the Holder
			// property through both.
			string xml = AutoXmlSerializer.Serialize(value).OuterXml;
			AssertSame(value, AutoXmlSerializer.Deserialize(xml));
			AssertSame(value, AutoXmlSerializer.DeserializeStreaming(xml));

			string held = AutoXmlSerializer.Serialize(new Holder { Value = value }).OuterXml;
			AssertSame(value, ((Holder)AutoXmlSerializer.Deserialize(held)).Value);
			AssertSame(value, ((Holder)AutoXmlSerializer.DeserializeStreaming(held)).Value);
		}

		[Fact]
		public void TypedPropertiesKeepNullsNullablesAndSubclasses()
		{
			Typed typed = new Typed { Some = 5, Bytes = new byte[] { 0, 1, 254, 255 }, Pet = new Dog { Name = "rex", Tricks = 2 } };
			typed.Animals = new List<Animal> { new Animal { Name = "cat" }, null, new Dog { Name = "fido", Tricks = 1 } };
			typed.ByShade = new Dictionary<Shade, Animal> { { Shade.Dark, new Dog { Tricks = 4 } }, { Shade.Light, null } };

			XmlDocument xd = AutoXmlSerializer.Serialize(typed);
			// A set nullable is written as plain text, and a null one as an element flagged
			// isNull. The byte array is written as text content.
			Assert.Equal("5", xd.DocumentElement["Some"].InnerText);
			Assert.Equal("True", xd.DocumentElement["None"].GetAttribute("isNull"));
			Assert.Equal("AAH+/w==", xd.DocumentElement["Bytes"].InnerText);

			// The DOM reader gets the XmlDocument itself, and the streaming reader gets its text.
			foreach (Typed back in new[] { (Typed)AutoXmlSerializer.Deserialize(xd), (Typed)AutoXmlSerializer.DeserializeStreaming(xd.OuterXml) })
			{
				Assert.Equal(5, back.Some);
				Assert.Null(back.None);
				Assert.Equal(typed.Bytes, back.Bytes);
				Assert.Equal(2, ((Dog)back.Pet).Tricks);
				Assert.Equal("cat", back.Animals[0].Name);
				// The first list item must stay a plain Animal, while the third comes back as a
				// Dog because its class is named in the XML.
				Assert.IsType<Animal>(back.Animals[0]);
				Assert.Null(back.Animals[1]);
				Assert.Equal(1, ((Dog)back.Animals[2]).Tricks);
				Assert.Equal(4, ((Dog)back.ByShade[Shade.Dark]).Tricks);
				Assert.Null(back.ByShade[Shade.Light]);
			}

			// A handler fetched directly writes a single node, and for the int? value it writes
			// the same text as in the document.
			XmlNode some = AutoXmlSerializer.GetBestSerializerHandler(typeof(int?)).Serialize(new XmlDocument(), "Some", null, typeof(int?), 5, SerializationOptions.Default);
			Assert.Equal("5", some.InnerText);
		}
	}
}
