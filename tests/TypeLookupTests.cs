/*
 * Tests that a class name resolves to its type however its assembly part is written, that a name
 * with no assembly is found in the calling assembly, that the type cache drops the aliases of
 * entries it evicts, and that a remapped old class name resolves and deserializes as its new
 * class.
 */
using System;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	/// <summary>
	/// Empty class that serves as the lookup target; because it is declared in the test assembly,
	/// the name-without-assembly test can find it there.
	/// </summary>
	public class Aliased { }

	public class TypeLookupTests
	{
		[Fact]
		public void EverySpellingOfAClassnameFindsTheType()
		{
			string name = typeof(Aliased).FullName;
			string asm = typeof(Aliased).Assembly.GetName().Name;

			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(name + ", " + asm));
			// The expected type is the same when a version field or a second assembly name follows
			// the assembly name.
			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(name + ", " + asm + ", Version=1.0.0.0"));
			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(typeof(Aliased).AssemblyQualifiedName));
			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(name + ", " + asm + ", Other.Assembly"));
			Assert.Equal(typeof(int), AutoXmlSerializer.GetTypeFromClassnameAuto("System.Int32"));
			Assert.Equal(typeof(int), AutoXmlSerializer.GetTypeFromClassnameAuto("System.Int32, mscorlib"));
			Assert.Equal(typeof(List<int>), AutoXmlSerializer.GetTypeFromClassnameAuto("System.Collections.Generic.List`1[[System.Int32, mscorlib]]"));
			// Assert.Throws requires exactly Exception, not a subclass, so an unknown class and
			// assembly must raise that base type.
			Assert.Throws<Exception>(() => AutoXmlSerializer.GetTypeFromClassnameAuto("No.Such.Class, No.Such.Assembly"));
		}

		[Fact]
		public void AClassnameWithoutItsAssemblyIsFoundInTheCallingAssembly()
		{
			Assert.Equal(typeof(Aliased), TypeUtils.GetTypeFromClassnameAuto(true, new List<string>(), new TypeCache(), typeof(Aliased).FullName));
		}

		[Fact]
		public void TheTypeCacheForgetsTheAliasesOfWhatItEvicts()
		{
			// With a capacity of one, int is expected to be evicted by the later adds, and reusing
			// its alias "Number" for long must not bring it back.
			TypeCache cache = new TypeCache(1);
			cache.AddToTypeCache(typeof(int), "Number");
			cache.AddToTypeCache(typeof(string), "Text");
			cache.AddToTypeCache(typeof(long), "Number");

			Assert.Null(cache.GetTypeFromCache(typeof(int).AssemblyQualifiedName));
			Assert.Equal(typeof(long), cache.GetTypeFromCache(typeof(long).AssemblyQualifiedName));
		}

		[Fact]
		public void ARemappedClassnameReadsAsItsNewClass()
		{
			// The remap key has no assembly part, yet the lookup below passes one, so the
			// remapping is expected to match on the class name alone.
			AutoXmlSerializer.RemapClassname("Old.Names.Aliased", typeof(Aliased).FullName + ", " + typeof(Aliased).Assembly.GetName().Name);

			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto("Old.Names.Aliased, Old.Assembly"));
			Assert.IsType<Aliased>(AutoXmlSerializer.Deserialize("<Aliased className=\"Old.Names.Aliased, Old.Assembly\" />"));
		}
	}
}
