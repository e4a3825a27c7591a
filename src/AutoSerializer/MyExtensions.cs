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
				int val = int.Parse(str);
				result = val;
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
				uint val = uint.Parse(str);
				result = val;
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
				short val = short.Parse(str);
				result = val;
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
				ushort val = ushort.Parse(str);
				result = val;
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
				long val = long.Parse(str);
				result = val;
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
				ulong val = ulong.Parse(str);
				result = val;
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
				byte val = byte.Parse(str);
				result = val;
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
				sbyte val = sbyte.Parse(str);
				result = val;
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

		public static bool Char_TryParse(string str, out char result)
		{
			try
			{
                char val = str[0];
				result = val;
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
				float val = float.Parse(str);
				result = val;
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
				double val = double.Parse(str);
				result = val;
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
				bool val = bool.Parse(str);
				result = val;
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

		public static Type[] Type_EmptyTypes
		{
			get
			{
				return new Type[0];
			}
		}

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
