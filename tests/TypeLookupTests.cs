using System;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class Aliased { }

	public class TypeLookupTests
	{
		[Fact]
		public void EverySpellingOfAClassnameFindsTheType()
		{
			string name = typeof(Aliased).FullName;
			string asm = typeof(Aliased).Assembly.GetName().Name;

			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(name + ", " + asm));
			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(name + ", " + asm + ", Version=1.0.0.0"));
			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(typeof(Aliased).AssemblyQualifiedName));
			Assert.Equal(typeof(Aliased), AutoXmlSerializer.GetTypeFromClassnameAuto(name + ", " + asm + ", Other.Assembly"));
			Assert.Equal(typeof(int), AutoXmlSerializer.GetTypeFromClassnameAuto("System.Int32"));
			Assert.Equal(typeof(int), AutoXmlSerializer.GetTypeFromClassnameAuto("System.Int32, mscorlib"));
			Assert.Equal(typeof(List<int>), AutoXmlSerializer.GetTypeFromClassnameAuto("System.Collections.Generic.List`1[[System.Int32, mscorlib]]"));
		}
	}
}
