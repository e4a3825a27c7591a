using System;
using System.Collections.Generic;

namespace Com.SellaTo.Utils
{
	internal class TypeNames
	{
		public string AssemblyQualifiedName { get; private set; }

		private List<string> myAliases = new List<string>();
		
		/// <summary>
		/// The aliases that can uniquely identify this type. The first element of the list
		/// will be unique for Types that have the same AssemblyQualifiedName.
		/// </summary>
		public IList<string> Aliases
		{
			// A read-only view over the live list, so aliases added later show through it.
			get { return myAliases.AsReadOnly(); }
		}

		public void AddAlias(string alias)
		{
			myAliases.Add(alias);
		}

		/// <param name="asmQualifiedName"></param>
		/// <param name="aliases">All aliases that should point to this type. This will 
		/// most commonly be just one: the assemblyqualifiedname of the Type.</param>
		public TypeNames(string asmQualifiedName, params string[] aliases)
		{
			AssemblyQualifiedName = asmQualifiedName;
			// Passing an explicit null array as aliases throws here.
			foreach (string alias in aliases)
			{
				myAliases.Add(alias);
			}
		}

		/// <summary>
		/// The alias list is duplicated, so the copy and the source never share it.
		/// </summary>
		private TypeNames(TypeNames other)
		{
			AssemblyQualifiedName = other.AssemblyQualifiedName;
			myAliases = null;
			if (other.myAliases != null)
			{
				myAliases = new List<string>(other.myAliases);
			}
		}
	}
}
