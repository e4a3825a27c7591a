/*
 * Converts Color values to and from the decimal string of their packed ARGB integer. Deserialize
 * first checks that the target type is handled. An empty string becomes null for Nullable targets
 * and the default Color otherwise, and any other text is parsed as an integer and rebuilt with
 * Color.FromArgb.
 */
using System;
using System.Drawing;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Drawing
{
	/// <summary>
	/// A serializer for Colors.
	/// </summary>
	/// <remarks>Uses the Color's 32-bit ARGB (Alpha,Red,Green,Blue;each taking 8 bits) value.</remarks>
	public class ColorSerializerHandler : StringSerializerHandler
	{
		public override Type[] HandledClasses
		{
			get { return new Type[] { typeof(Color) }; }
		}

		public override string Serialize(object value)
		{
			// Alpha sits in the top byte, so opaque colors come out negative; opaque red,
			// 0xFFFF0000, is written as "-65536".
			return ((Color)value).ToArgb().ToString();
		}

		public override object Deserialize(Type type, string s, DeserializationOptions options)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			if (!CanHandle(type))
			{
				if (options.ThrowIncompatibleTypeExceptions)
				{
					throw new AutoSerializerException(string.Format(
						"This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
				}
				else
				{
					return null;
				}
			}


			if (string.IsNullOrEmpty(s))
			{
				if (Nullable.GetUnderlyingType(type) != null)
				{ // for Nullable types, a null string means actually null
					return null;
				}
				return default(Color);
			}


			int i = 0;
			if (MyExtensions.Int_TryParse(s, out i))
			{
				return Color.FromArgb(i);
			}

			// Text that does not parse as an integer yields the default Color instead of an
			// exception.
			return default(Color);
		}
	}
}
