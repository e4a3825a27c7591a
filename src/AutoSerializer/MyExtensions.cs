/*
 * Parsing and reflection helpers used in place of framework methods. Each *_TryParse wraps the
 * matching Parse call in a try/catch and returns false with a zero value on any exception. That
 * covers null input, bad format and overflow alike: for example, Byte_TryParse("300") overflows
 * and yields 0 and false. The Parse(string) overloads use the current culture, so
 * Float_TryParse("1.5") may fail where the decimal separator is a comma. The type helpers give an
 * empty Type array and look up an implemented interface by its full name.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
	static class MyExtensions
	{
		#region int extensions

		public static bool Int_TryParse(string str, out int result)
		{
			try
			{
				result = int.Parse(str);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		public static bool Uint_TryParse(string str, out uint result)
		{
			try
			{
				result = uint.Parse(str);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		public static bool Short_TryParse(string str, out short result)
		{
			try
			{
				result = short.Parse(str);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		public static bool Ushort_TryParse(string str, out ushort result)
		{
			try
			{
				result = ushort.Parse(str);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		public static bool Long_TryParse(string str, out long result)
		{
			try
			{
				result = long.Parse(str);
				return true;
			}
			catch
			{
				result = 0L;
				return false;
			}
		}

		public static bool Ulong_TryParse(string str, out ulong result)
		{
			try
			{
				result = ulong.Parse(str);
				return true;
			}
			catch
			{
				result = 0L;
				return false;
			}
		}

		public static bool Byte_TryParse(string str, out byte result)
		{
			try
			{
				result = byte.Parse(str);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		public static bool Sbyte_TryParse(string str, out sbyte result)
		{
			try
			{
				result = sbyte.Parse(str);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		#endregion
		#region char extensions

		/// <summary>
		/// Takes only the first character, so "xyz" gives 'x' and true, while an empty or null
		/// string throws inside the try and gives '\0' and false.
		/// </summary>
		public static bool Char_TryParse(string str, out char result)
		{
			try
			{
				result = str[0];
				return true;
			}
			catch
			{
				result = '\0';
				return false;
			}
		}

		#endregion
		#region float extensions

		public static bool Float_TryParse(string str, out float result)
		{
			try
			{
				result = float.Parse(str);
				return true;
			}
			catch
			{
				result = 0f;
				return false;
			}
		}

		#endregion
		#region double extensions

		public static bool Double_TryParse(string str, out double result)
		{
			try
			{
				result = double.Parse(str);
				return true;
			}
			catch
			{
				result = 0.0;
				return false;
			}
		}

		#endregion
		#region bool extensions

		public static bool Bool_TryParse(string str, out bool result)
		{
			try
			{
				result = bool.Parse(str);
				return true;
			}
			catch
			{
				result = false;
				return false;
			}
		}
		
		#endregion
		#region type extensions

		/// <summary>
		/// Each get allocates a new zero-length array, so callers may keep or pass it without
		/// sharing an instance.
		/// </summary>
		public static Type[] Type_EmptyTypes
		{
			get
			{
				return new Type[0];
			}
		}

		/// <summary>
		/// Matches on FullName exactly, so a namespace-qualified name is required. Returns the
		/// first matching interface from GetInterfaces, or null if none matches.
		/// </summary>
		internal static Type Type_GetInterface(Type type, string typeName)
		{
			foreach (Type iface in type.GetInterfaces())
			{
				if (iface.FullName == typeName)
				{
					return iface;
				}
			}
			return null; // no such interface
		}

		#endregion
	}
}
