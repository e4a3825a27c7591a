/*
 * Checks the static handler registry of AutoXmlSerializer. It covers adding handler types and
 * instances, choosing the best handler for a type, and resetting to the built-in set. It also
 * covers finding classes by name in search assemblies. Tests that change the registry call
 * ResetSerializerHandlers in a finally block, since the registry is shared by every test in the
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	/// <summary>
	/// A string handler that uppercases its output and does not claim to be the default for string.
	/// Adding it without the default flag therefore changes nothing.
	/// </summary>
	public class ShoutingStringHandler : StringSerializerHandler
	{
		public override bool IsHandledClassDefault
		{
			get { return false; }
		}

		public override string Serialize(object value)
		{
			return ((string)value).ToUpperInvariant();
		}
	}

	/// <summary>
	/// An ArrayList subclass with no handler of its own, used to see the best-handler search reach
	/// its base class.
	/// </summary>
	public class Names : ArrayList { }

	public class Found { }

	public class RegistryTests
	{
		private static string Shout(string s)
		{
			return AutoXmlSerializer.Serialize(new Holder { Value = s }).DocumentElement["Value"].InnerText;
		}

		[Fact]
		public void HandlersAddedByHandServeOnlyWhenSetAsDefaultAndGoOnReset()
		{
			try
			{
				// With false, the handler is registered and can be found by its type or by its
				// assembly-qualified name. String values still use the built-in handler.
				IAutoXmlSerializerHandler added = AutoXmlSerializer.AddSerializerHandler(typeof(ShoutingStringHandler), false);
				Assert.Same(added, AutoXmlSerializer.GetSerializerHandler(typeof(ShoutingStringHandler)));
				Assert.Same(added, AutoXmlSerializer.GetSerializerHandler(typeof(ShoutingStringHandler).AssemblyQualifiedName));
				Assert.Equal("quiet", Shout("quiet"));

				// Adding the same instance again with true makes it the best handler for string.
				AutoXmlSerializer.AddSerializerHandler(added, true);
				Assert.Same(added, AutoXmlSerializer.GetBestSerializerHandler(typeof(string)));
				Assert.Equal("LOUD", Shout("loud"));
			}
			finally
			{
				AutoXmlSerializer.ResetSerializerHandlers();
			}
			// After the reset the built-in string handler is back, and output is no longer
			// uppercased.
			Assert.IsType<StringSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(typeof(string)));
			Assert.Equal("quiet", Shout("quiet"));
		}

		[Fact]
		public void AHandlerFoundAtStartUpIsMadeTheDefaultByItsType()
		{
			try
			{
				// Registering the type with true makes the universal sortable pattern serve
				// DateTime values, even inside an object-typed property.
				AutoXmlSerializer.AddSerializerHandler(typeof(UniversalSortableDateTimePatternSerializerHandler), true);
				Holder holder = new Holder { Value = new DateTime(2022, 1, 1, 10, 0, 0) };
				Assert.Equal("2022-01-01 10:00:00Z", AutoXmlSerializer.Serialize(holder).DocumentElement["Value"].InnerText);
			}
			finally
			{
				AutoXmlSerializer.ResetSerializerHandlers();
			}
		}

		[Fact]
		public void OnlyHandlerClassesAreAdded()
		{
			// A type that is not a handler, or an abstract handler, is refused with
			// ArgumentException. Nothing is registered under the refused name.
			Assert.Throws<ArgumentException>(() => AutoXmlSerializer.AddSerializerHandler(typeof(string)));
			Assert.Throws<ArgumentException>(() => AutoXmlSerializer.AddSerializerHandler(typeof(AbstractAutoXmlSerializerHandler), true));
			Assert.Null(AutoXmlSerializer.GetSerializerHandler(typeof(string).AssemblyQualifiedName));
		}

		[Fact]
		public void TheBestHandlerFollowsBaseClassesAndGenericDefinitions()
		{
			Assert.IsType<NumericSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler("System.Int32"));
			// List of Person resolves through its generic definition, Names through its ArrayList
			// base, Shade as an enum and Person[] as an array. Dog falls to the default handler.
			Assert.IsType<GenericListSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(typeof(List<Person>)));
			Assert.IsType<ListSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(new Names()));
			Assert.IsType<EnumSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(typeof(Shade)));
			Assert.IsType<ArraySerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(typeof(Person[])));
			Assert.Equal("NullableSerializerHandler", AutoXmlSerializer.GetBestSerializerHandler(typeof(int?)).GetType().Name);
			Assert.IsType<DefaultSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(typeof(Dog)));
		}

		[Fact]
		public void AnOldHandlerNameInXmlFindsTheHandler()
		{
			// The handler attribute names a DateSerializerHandler under another namespace and
			// assembly. Reading must still turn the text into a DateTime of that date.
			string xml = string.Format("<Holder className=\"{0}\"><Value className=\"System.DateTime\" handler=\"{1}\">2020-02-29</Value></Holder>",
				typeof(Holder).AssemblyQualifiedName,
				"Com.Lorravo.Utils.AutoSerializer.Handlers.Custom.DateSerializerHandler, DlipsUtils, Version=6.4.4.0, Culture=neutral, PublicKeyToken=null");

			Assert.Equal(new DateTime(2020, 2, 29), ((Holder)AutoXmlSerializer.Deserialize(xml)).Value);
		}

		[Fact]
		public void SearchAssembliesFindClassesNamedWithoutTheirAssembly()
		{
			// Removing the test assembly makes a class name without an assembly unresolvable.
			// Adding the assembly back through one of its types makes the same name resolve.
			AutoXmlSerializer.RemoveSearchAssembly(typeof(Found).Assembly);
			Assert.Throws<Exception>(() => AutoXmlSerializer.GetTypeFromClassnameAuto(typeof(Found).FullName));

			AutoXmlSerializer.AddSearchAssembly(typeof(Found));
			Assert.Equal(typeof(Found), AutoXmlSerializer.GetTypeFromClassnameAuto(typeof(Found).FullName));
		}
	}
}
