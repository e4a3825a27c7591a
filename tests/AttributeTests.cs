/*
 * Checks how the AutoSerialize attributes on properties shape the XML that AutoXmlSerializer
 * writes, and how the same attributes guide reading it back. Decorated carries one property per
 * attribute variant, and the main test asserts on both the written XML and the restored object.
 * Smaller classes isolate renamed elements combined with other attributes, dictionary handlers,
 * two properties claiming one XML attribute, and classes without a parameterless constructor. The
 * date handler test changes the process culture and the TZ variable, and restores both in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class Decorated
	{
		[AutoSerializeIgnore]
		public string Secret { get; set; }
		[XmlIgnore]
		public string Scratch { get; set; }
		[AutoSerializeForceInclude]
		public string Computed { get { return "computed"; } }
		public string ReadOnly { get { return "read-only"; } }
		[AutoSerializeIgnoreNull]
		public string Note { get; set; }
		/// <summary>
		/// Sample sets Remark to an empty string, yet no Remark element is written and null is read
		/// back. The given string is therefore treated like null when deciding what to skip.
		/// </summary>
		[AutoSerializeIgnoreNull("")]
		public string Remark { get; set; }
		[AutoSerializeAsXmlAttribute]
		public int Id { get; set; }
		[AutoSerializeAsXmlAttribute("code")]
		public string Code { get; set; }
		[AutoSerializeAsXmlElement("Label")]
		public string Title { get; set; }
		/// <summary>
		/// With no name given, the value goes into an attribute named val on the Size element, as
		/// the test asserts. Weight below names its attribute w instead.
		/// </summary>
		[AutoSerializeAsXmlChildElementAttribute]
		public int Size { get; set; }
		[AutoSerializeAsXmlChildElementAttribute("w")]
		public double Weight { get; set; }
		[AutoSerializeForceHandler(typeof(DateSerializerHandler))]
		public DateTime Day { get; set; }
		[AutoSerializeForceHandler(typeof(UniversalSortableDateTimePatternSerializerHandler))]
		public DateTime Stamp { get; set; }
		[AutoSerializeForceHandler(typeof(GenericDictionaryStringStringSerializerHandler))]
		public Dictionary<string, string> Map { get; set; }
		[AutoSerializeForceHandler(typeof(GenericDictionaryStringAnyObjectSerializerHandler))]
		public Dictionary<string, object> Bag { get; set; }
	}

	public class Clash
	{
		[AutoSerializeAsXmlAttribute("same")]
		public string First { get; set; }
		[AutoSerializeAsXmlAttribute("same")]
		public string Second { get; set; }
	}

	public class Renamed
	{
		[AutoSerializeAsXmlElement("When")]
		[AutoSerializeForceHandler(typeof(DateSerializerHandler))]
		public DateTime Day { get; set; }
		[AutoSerializeAsXmlElement("Sz")]
		[AutoSerializeAsXmlChildElementAttribute("v")]
		public int Size { get; set; }
	}

	public class Maps
	{
		[AutoSerializeForceHandler(typeof(GenericDictionaryStringStringSerializerHandler))]
		public Dictionary<string, string> Map { get; set; }
		[AutoSerializeForceHandler(typeof(GenericDictionaryStringAnyObjectSerializerHandler))]
		public Dictionary<string, object> Bag { get; set; }
	}

	public class SmallNumbers
	{
		public SmallNumbers(sbyte small, decimal exact)
		{
		}

		public sbyte Small { get; set; }
	}

	public class NoDefaultConstructor
	{
		public NoDefaultConstructor(int count, string name)
		{
			Count = count;
			Name = name;
		}

		public NoDefaultConstructor(Person person)
		{
		}

		public int Count { get; set; }
		public string Name { get; set; }
	}

	public class AttributeTests
	{
		private static Decorated Sample()
		{
			// Secret and Scratch get values so that their absence from the XML proves the ignore
			// attributes worked. Note stays null and Remark is empty, which exercises both forms
			// of the ignore-null attribute.
			Decorated d = new Decorated { Secret = "s", Scratch = "x", Remark = "", Id = 7, Code = "c", Title = "t", Size = 3, Weight = 2.5 };
			d.Day = new DateTime(2020, 2, 29, 13, 14, 15);
			d.Stamp = new DateTime(2021, 3, 4, 5, 6, 7);
			d.Map = new Dictionary<string, string> { { "a", "x" }, { "b", "y" } };
			d.Bag = new Dictionary<string, object> { { "n", 1 }, { "s", "two" } };
			return d;
		}

		[Fact]
		public void AttributesShapeTheXmlAndAreReadBack()
		{
			XmlElement root = AutoXmlSerializer.Serialize(Sample()).DocumentElement;

			Assert.Null(root["Secret"]);
			Assert.Null(root["Scratch"]);
			Assert.Equal("computed", root["Computed"].InnerText);
			// ReadOnly has only a getter and no force-include attribute, so it is not written.
			// Computed is written only because it is forced.
			Assert.Null(root["ReadOnly"]);
			Assert.Null(root["Note"]);
			Assert.Null(root["Remark"]);
			Assert.Equal("7", root.GetAttribute("Id"));
			Assert.Equal("c", root.GetAttribute("code"));
			Assert.Null(root["Title"]);
			Assert.Equal("t", root["Label"].InnerText);
			Assert.Equal("3", root["Size"].GetAttribute("val"));
			Assert.Equal("2.5", root["Weight"].GetAttribute("w"));
			// DateSerializerHandler writes only the date, so the 13:14:15 time set in Sample is
			// dropped. The read-back value checked below is midnight of that day.
			Assert.Equal("2020-02-29", root["Day"].InnerText);
			Assert.Equal("2021-03-04 05:06:07Z", root["Stamp"].InnerText);
			Assert.Equal("x", root["Map"]["a"].InnerText);
			Assert.Equal("two", root["Bag"]["s"].InnerText);

			// Reading from the text lets the root className select Decorated. Each attribute must
			// then map its renamed or moved XML back to the same property.
			Decorated back = (Decorated)AutoXmlSerializer.Deserialize(root.OwnerDocument.OuterXml);
			Assert.Null(back.Secret);
			Assert.Null(back.Scratch);
			// Remark comes back null rather than the empty string it held, because it was never
			// written.
			Assert.Null(back.Remark);
			Assert.Equal(7, back.Id);
			Assert.Equal("c", back.Code);
			Assert.Equal("t", back.Title);
			Assert.Equal(3, back.Size);
			Assert.Equal(2.5, back.Weight);
			Assert.Equal(new DateTime(2020, 2, 29), back.Day);
			Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), back.Stamp);
			Assert.Equal(Sample().Map, back.Map);
			Assert.Equal(Sample().Bag, back.Bag);
		}

		[Fact]
		public void RenamedElementsKeepTheirForcedHandlerAndChildAttribute()
		{
			// Each property carries two attributes. The round trip checks that renaming the
			// element does not lose the forced handler or the child attribute name when reading.
			string xml = AutoXmlSerializer.Serialize(new Renamed { Day = new DateTime(2020, 2, 29), Size = 3 }).OuterXml;

			Renamed back = (Renamed)AutoXmlSerializer.Deserialize(xml);

			Assert.Equal(new DateTime(2020, 2, 29), back.Day);
			Assert.Equal(3, back.Size);
		}

		[Fact]
		public void DateHandlersWriteInvariantUtcAndReadAnEmptyNullableAsNull()
		{
			DateSerializerHandler date = new DateSerializerHandler();
			UniversalSortableDateTimePatternSerializerHandler stamp = new UniversalSortableDateTimePatternSerializerHandler();
			// Empty text read for DateTime? yields null rather than a parse failure.
			Assert.Null(date.Deserialize(typeof(DateTime?), "", DeserializationOptions.Default));
			Assert.Null(stamp.Deserialize(typeof(DateTime?), "", DeserializationOptions.Default));

			// The current culture and TZ are saved so the finally block can restore them. The test
			// then switches to a culture whose default calendar is not Gregorian, and clears
			// cached zone data so the next local conversion sees the new TZ.
			CultureInfo culture = CultureInfo.CurrentCulture;
			string zone = Environment.GetEnvironmentVariable("TZ");
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("th-TH");
				Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
				TimeZoneInfo.ClearCachedData();
				DateTime local = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Local);

				Assert.Equal("2020-02-29", date.Serialize(new DateTime(2020, 2, 29)));
				// The expected text is built with the invariant culture from the UTC form of the
				// local time. The stamp handler must therefore convert to UTC before formatting,
				// and the date check shows the year is not written in the Thai calendar.
				Assert.Equal(local.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "Z", stamp.Serialize(local));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void DictionaryHandlersKeepKeysThatAreNoXmlNamesAndNullValues()
		{
			Maps maps = new Maps();
			// Keys with a space or a leading digit are not valid XML names, and Bag holds a null
			// value. Both must survive through the DOM reader and through the streaming reader.
			maps.Map = new Dictionary<string, string> { { "two words", "x" }, { "1st", "y" } };
			maps.Bag = new Dictionary<string, object> { { "two words", 1 }, { "none", null } };
			string xml = AutoXmlSerializer.Serialize(maps).OuterXml;

			foreach (Maps back in new[] { (Maps)AutoXmlSerializer.Deserialize(xml), (Maps)AutoXmlSerializer.DeserializeStreaming(xml) })
			{
				Assert.Equal(maps.Map, back.Map);
				Assert.Equal(maps.Bag, back.Bag);
			}
		}

		[Fact]
		public void IgnoredPropertiesAreNotReadFromXml()
		{
			// Hand-written XML supplies values for both ignored properties. The reader must skip
			// them while still reading the Id attribute.
			string xml = string.Format("<Decorated className=\"{0}\" Id=\"1\"><Secret>s</Secret><Scratch>x</Scratch></Decorated>", typeof(Decorated).AssemblyQualifiedName);

			Decorated back = (Decorated)AutoXmlSerializer.Deserialize(xml);

			Assert.Equal(1, back.Id);
			Assert.Null(back.Secret);
			Assert.Null(back.Scratch);
		}

		[Fact]
		public void TwoPropertiesCannotWriteOneAttribute()
		{
			Clash clash = new Clash { First = "1", Second = "2" };

			// With default options, two properties writing the attribute "same" raise an
			// exception. Under Clean no exception is raised, and the first property's value is the
			// one kept.
			Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.Serialize(clash));
			Assert.Equal("1", AutoXmlSerializer.Serialize(clash, SerializationOptions.Clean).DocumentElement.GetAttribute("same"));
		}

		[Fact]
		public void AClassWithoutAParameterlessConstructorIsBuiltFromDefaults()
		{
			// NoDefaultConstructor offers only constructors with parameters, yet the object is
			// still created and then filled from the XML.
			string xml = AutoXmlSerializer.Serialize(new NoDefaultConstructor(4, "four")).OuterXml;

			NoDefaultConstructor back = (NoDefaultConstructor)AutoXmlSerializer.Deserialize(xml);

			Assert.Equal(4, back.Count);
			Assert.Equal("four", back.Name);

			// The only constructor of SmallNumbers takes an sbyte and a decimal. The reader must
			// supply arguments of those types before Small is set from the XML.
			xml = AutoXmlSerializer.Serialize(new SmallNumbers(0, 0) { Small = -5 }).OuterXml;
			SmallNumbers small = (SmallNumbers)AutoXmlSerializer.Deserialize(xml);
			Assert.Equal(-5, small.Small);
		}
	}
}
