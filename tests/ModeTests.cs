/*
 * Checks what type metadata each SerializationOptions preset writes, and that reading still works.
 * Default names a class only where the value is not the declared type, while Verbose and Debug
 * name class and handler on every non-null element. Clean names neither. Write builds a fixed
 * Kennel holding an exact-type value, a subclass in a base-typed property, a string in an object
 * property, and a null.
 */
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class Animal
	{
		public string Name { get; set; }
	}

	public class Dog : Animal
	{
		public int Tricks { get; set; }
	}

	public class Kennel
	{
		public Animal Exact { get; set; }
		public Animal Pet { get; set; }
		public object Any { get; set; }
		public string Missing { get; set; }
	}

	public class ModeTests
	{
		private static XmlElement Write(SerializationOptions options)
		{
			Kennel kennel = new Kennel { Exact = new Animal { Name = "cat" }, Pet = new Dog { Name = "rex", Tricks = 3 }, Any = "text" };
			return AutoXmlSerializer.Serialize(kennel, options).DocumentElement;
		}

		private static string Attr(XmlNode node, string name)
		{
			return node.Attributes[name] == null ? null : node.Attributes[name].Value;
		}

		[Fact]
		public void MinimalNamesTheClassOnlyWhereTheValueIsNotTheExpectedType()
		{
			XmlElement root = Write(SerializationOptions.Default);

			Assert.Equal(typeof(Kennel).AssemblyQualifiedName, Attr(root, "className"));
			// Exact holds an Animal in an Animal property, and Name is a string in a string
			// property, so neither needs a class name.
			Assert.Null(Attr(root["Exact"], "className"));
			Assert.Null(Attr(root["Exact"]["Name"], "className"));
			Assert.Equal(typeof(Dog).AssemblyQualifiedName, Attr(root["Pet"], "className"));
			Assert.Equal(typeof(string).AssemblyQualifiedName, Attr(root["Any"], "className"));
			// The null Missing property is still written, flagged with isNull.
			Assert.Equal("True", Attr(root["Missing"], "isNull"));
			Assert.Empty(root.SelectNodes("//@handler"));
		}

		[Fact]
		public void VerboseNamesClassAndHandlerOnEveryNode()
		{
			foreach (SerializationOptions options in new[] { SerializationOptions.Verbose, SerializationOptions.Debug })
			{
				XmlElement root = Write(options);

				Assert.Equal(typeof(DefaultSerializerHandler).AssemblyQualifiedName, Attr(root, "handler"));
				Assert.Equal(typeof(StringSerializerHandler).AssemblyQualifiedName, Attr(root["Exact"]["Name"], "handler"));
				Assert.Equal(typeof(string).AssemblyQualifiedName, Attr(root["Exact"]["Name"], "className"));
				// Elements flagged isNull are left out of this check.
				foreach (XmlElement e in root.SelectNodes("//*[not(@isNull)]"))
				{
					Assert.NotNull(Attr(e, "className"));
					Assert.NotNull(Attr(e, "handler"));
				}
				Kennel back = (Kennel)AutoXmlSerializer.Deserialize(root.OwnerDocument.OuterXml);
				Assert.Equal(3, ((Dog)back.Pet).Tricks);
			}
		}

		[Fact]
		public void CleanWritesNoTypeMetadata()
		{
			XmlElement root = Write(SerializationOptions.Clean);

			Assert.Empty(root.SelectNodes("//@className"));
			Assert.Empty(root.SelectNodes("//@handler"));
			// Without class names the generic overload supplies the root type, and each property
			// is read as its declared type. Pet therefore comes back as a plain Animal that keeps
			// its name.
			Kennel back = AutoXmlSerializer.Deserialize<Kennel>(root.OwnerDocument.OuterXml);
			Assert.Equal("rex", back.Pet.Name);
			Assert.IsType<Animal>(back.Pet);
		}

		[Fact]
		public void DefaultSerializationOptionsAreUsedAndHandedOutAsCopies()
		{
			try
			{
				// The stored defaults are handed out as copies, so changing Mode on the returned
				// object leaves them equal to Verbose. The finally block restores Default so later
				// tests see the usual output.
				AutoXmlSerializer.DefaultSerializationOptions = SerializationOptions.Verbose;
				Assert.NotNull(Attr(AutoXmlSerializer.Serialize(new Animal()).DocumentElement, "handler"));

				AutoXmlSerializer.DefaultSerializationOptions.Mode = SerializationMode.None;
				Assert.Equal(SerializationOptions.Verbose, AutoXmlSerializer.DefaultSerializationOptions);
			}
			finally
			{
				AutoXmlSerializer.DefaultSerializationOptions = SerializationOptions.Default;
			}
			Assert.Null(Attr(AutoXmlSerializer.Serialize(new Animal()).DocumentElement, "handler"));
		}
	}
}
