using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace Com.SellaTo.Utils
{
	internal static class TypeUtils
	{
		#region static somewhat thread-safe case-sensitive type name cache (assumes that "System.IO.FileInfo,System" has the same type as "System.IO.FileInfo")
		/// <summary>
		/// Shared by every lookup that does not pass its own cache.
		/// </summary>
		private static TypeCache s_TypeCache = new TypeCache(30);
		#endregion

		#region assertType
		/// <summary>
		/// Returns the given object as type T, or the default of T if it is null.
		/// Throws a <see cref="TypeAssertionException"/> if the object is not of type T.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static T AssertType<T>(object obj)
		{
			if (obj == null)
			{
				// Null passes for any T and returns its default, e.g. 0 for int.
				return default(T);
			}

			if (!(obj is T))
			{
				throw TypeAssertionException.Create(typeof(T), obj.GetType());
			}

			return (T)obj;
		}
		#endregion

		#region getType
		/// <summary>
		/// uses the global type cache
		/// </summary>
		/// <param name="throwExceptionIfNotFound"></param>
		/// <param name="searchAssembliesNames"></param>
		/// <param name="classname"></param>
		/// <returns></returns>
		public static Type GetTypeFromClassnameAuto(bool throwExceptionIfNotFound, IList<string> searchAssembliesNames, string classname)
		{
			return GetTypeFromClassnameAuto(throwExceptionIfNotFound, searchAssembliesNames, s_TypeCache, classname);
		}

		/// <summary>
		/// Gets a Type from a type name by inspecting several different attempted matches, returning the first match.
		/// </summary>
		public static Type GetTypeFromClassnameAuto(
			bool throwExceptionIfNotFound, IList<string> searchAssemblyNames, TypeCache typeCache, string classname)
		{
			// An empty name returns null even when throwExceptionIfNotFound is true.
			if (string.IsNullOrEmpty(classname))
			{
				return null;
			}

			if (typeCache == null)
			{
				typeCache = s_TypeCache;
			}

			Type t = typeCache.GetTypeFromCache(classname);
			if (t != null)
			{
				return t;
			}


			int pos = 0;

			bool isArrayOfNamedType = false;
			// A '[' not directly followed by ']' marks bracketed type arguments; then the
			// comma-stripping candidates are skipped, since those commas belong to inner names.
			for (pos = classname.IndexOf("["); pos != -1; pos = classname.IndexOf("[", pos+1))
			{
				if (pos+1 < classname.Length)
				{
					if (classname[pos+1] != ']')
					{
						isArrayOfNamedType = true;
						break;
					}
				}
			}

			#region create list of possible names to use to load type
			List<string> possibleClassnames = new List<string>();

			possibleClassnames.Add(classname);

			if (!isArrayOfNamedType)
			{
				// With two or more commas, also try up to the second one: "N.T, Asm, Version=x"
				// adds "N.T, Asm", and the next step adds "N.T".
				if (StringUtils.CountCharacters(",", classname) >= 2) // uh oh, 2 assemblynames
				{
					pos = classname.IndexOf(',');
					pos = classname.IndexOf(',', pos+1);
					possibleClassnames.Add(classname.Substring(0, pos)); // just the 1st assemblyname
				}
				
				if (classname.IndexOf(",") != -1) // take out 1 assemblyname
				{
					// just the 1st assemblyname
					possibleClassnames.Add(classname.Substring(0, classname.IndexOf(",")));
				}
			}
			#endregion

			// Steps run in order: cache, Type.GetType, listed assemblies, then calling and
			// executing assemblies; the first hit ends the search.
			bool triedEverythingNoNeed = false;
			int step = 1;
			do
			{
				if (step == 1)
				{
					foreach (string name in possibleClassnames)
					{
						t = typeCache.GetTypeFromCache(name);
						if (t != null)
						{
							break;
						}
					}
				}
				else if (step == 2)
				{  // User has included library in References
					foreach (string name in possibleClassnames)
					{
						try
						{
							// Exceptions are swallowed so a bad candidate just moves on to the
							// next.
							t = Type.GetType(name);
							
						}
						catch (Exception) { }
						if (t != null)
						{
							break;
						}
					}
				}
				else if (step == 3)
				{   // User explicity specifies location of library
					foreach (string assemblyName in searchAssemblyNames)
					{
						try
						{
							// find the assembly
							Assembly asm;
							// An existing file path is loaded from disk; anything else is treated
							// as an assembly name.
							if (File.Exists(assemblyName))
							{
								// check to see if the assemblyName is just a file
								// in the current directory
								 asm = Assembly.LoadFrom(assemblyName);
							}
							else // it's an actual assemblyName
							{
								asm = Assembly.Load(assemblyName);
							}

							// now look for it within the newly loaded assembly
							foreach (string name in possibleClassnames)
							{
								try
								{
									t = asm.GetType(name);
								}
								catch (Exception) { }
								if (t != null)
								{
									break;
								}
							}
						}
						catch (Exception) { }

						if (t != null)
						{
							break;
						}
					}
				}
				else if (step == 4)
				{ // try cur execting and calling assemblies
					Assembly[] asms = new Assembly[] 
					{
						Assembly.GetCallingAssembly(),
						Assembly.GetExecutingAssembly()
					};

					foreach (Assembly asm in asms)
					{
						if (asm != null)
						{
							foreach (string name in possibleClassnames)
							{
								t = asm.GetType(name);
								if (t != null)
								{
									break;
								}
							}
						}
						if (t != null)
						{
							break;
						}
					}
				}
				else if ((step == 5) && (isArrayOfNamedType != false))
				{
					// Step 5 ends the search in either branch.
					triedEverythingNoNeed = true; // the classname is of array of named type and there isn't a type located under the entire string
				}
				else
				{
					triedEverythingNoNeed = true;
				}

				if (t != null)
				{
					break;
				}

				step++;
			} while ((t == null) && (!triedEverythingNoNeed));


			// Every candidate name is cached for the found type, so later lookups by any of them
			// are answered from the cache.
			if (t != null)
			{
				// found a new type - cache it
				typeCache.AddToTypeCache(t, possibleClassnames.ToArray());
			}
			else
			{
				if (throwExceptionIfNotFound)
				{
					// A plain Exception, not AutoSerializerException.
					throw new Exception(string.Format(
						"Could not find type: \"{0}\"", classname));
				}
			}

			return t;
		}
		#endregion

	}
}
