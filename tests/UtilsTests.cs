/*
 * Tests the file helpers (appending writes, reusing a safe subdirectory, relative paths that leave
 * sibling directories whole), searching a string for an empty pattern, reading namespaces from an
 * XML root element followed by a comment, and deep comparison of dictionaries that hold null
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace Com.SellaTo.Utils.AutoSerializer.Tests
{
	public class UtilsTests
	{
		[Fact]
		public void FileUtilsAppendFindTheirSafeDirectoryAndLeaveSiblingPathsWhole()
		{
			// A fresh directory with a GUID name keeps each run separate, and the finally block
			// deletes it recursively.
			DirectoryInfo root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
			try
			{
				string file = Path.Combine(root.FullName, "data.bin");
				FileUtils.ToFileSystem(file, new byte[] { 1, 2 });
				FileUtils.ToFileSystem(file, new byte[] { 3 }, FileMode.Append);
				Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));

				DirectoryInfo made = FileUtils.CreateOrGetSafeSubdirectory(root, "my dir", 20);
				Assert.Equal(made.FullName, FileUtils.CreateOrGetSafeSubdirectory(root, "my dir", 20).FullName);

				// root plus "2" starts with root's text but is a different directory, so the path
				// must come back unchanged rather than be made relative.
				string sibling = root.FullName + "2" + Path.DirectorySeparatorChar + "file";
				Assert.Equal(sibling, FileUtils.GetRelativePath(root, sibling));
				Assert.Equal(Path.Combine("sub", "file"), FileUtils.GetRelativePath(root, Path.Combine(root.FullName, "sub", "file")));
			}
			finally
			{
				root.Delete(true);
			}
		}

		[Fact]
		public void AnEmptyTextOccursAtEveryCharacter()
		{
			// Searching "abc" for an empty pattern gives a match at each index 0, 1 and 2, but not
			// at 3 after the last character.
			Assert.Equal(new int[] { 0, 1, 2 }, StringUtils.OccurrencesOf("abc", ""));
		}

		[Fact]
		public void NamespacesAreReadFromTheRootElementBeforeAComment()
		{
			XmlDocument xd = new XmlDocument();
			// The comment is a second top-level node, and the declaration on the root must still
			// be found.
			xd.LoadXml("<root xmlns:b=\"urn:b\" /><!-- end -->");

			Assert.Equal("urn:b", XmlUtils.LoadXmlNamespaceManager(xd).LookupNamespace("b"));
		}

		[Fact]
		public void DictionariesWithNullValuesCompare()
		{
			Hashtable table = new Hashtable();
			table["k"] = null;
			Hashtable other = new Hashtable();
			other["k"] = "v";
			Dictionary<string, string> map = new Dictionary<string, string> { { "k", null } };

			// A null value against "v" under the same key must compare unequal, and a clone
			// holding the same null must compare equal; the generic overload is checked the same
			// way.
			Assert.False(IListUtils.DeepCompare(table, other));
			Assert.True(IListUtils.DeepCompare(table, (Hashtable)table.Clone()));
			Assert.False(IListUtils.DeepCompare<string, string>(map, new Dictionary<string, string> { { "k", "v" } }));
			Assert.True(IListUtils.DeepCompare<string, string>(map, new Dictionary<string, string> { { "k", null } }));
		}
	}
}
