using System.Collections.Generic;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class Person
	{
		public string Name { get; set; }
		public int Age { get; set; }
		public List<string> Tags { get; set; }
	}

	public class RoundTripTests
	{
		[Fact]
		public void SerializeThenDeserializeGivesAnEqualObject()
		{
			Person p = new Person { Name = "Ada", Age = 36, Tags = new List<string> { "a", "b" } };

			XmlDocument xd = AutoXmlSerializer.Serialize(p);
			Person back = (Person)AutoXmlSerializer.Deserialize(xd.OuterXml);

			Assert.Equal("Person", xd.DocumentElement.Name);
			Assert.Equal("Ada", back.Name);
			Assert.Equal(36, back.Age);
			Assert.Equal(new[] { "a", "b" }, back.Tags);
		}
	}
}
