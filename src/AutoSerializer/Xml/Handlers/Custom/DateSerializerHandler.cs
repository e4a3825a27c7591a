using System;
using System.Globalization;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
	/// <summary>
	/// A serializer for DateTimes, taking care of converting it into an XML representation detailing
	/// the date only (no time), and converting it back into a DateTime.
	/// </summary>
	public class DateSerializerHandler : StringSerializerHandler
	{
		/// <summary>
		/// Date only, in invariant culture; the time of day is dropped on Serialize, so a round
		/// trip always gives midnight.
		/// </summary>
		public const string DATE_FORMAT = "yyyy-MM-dd";

		public override bool IsHandledClassDefault
		{
			get { return false; }
		}

		public override Type[] HandledClasses
		{
			get { return new Type[] { typeof(DateTime) }; }
		}

		public override string Serialize(object value)
		{
			return ((DateTime)value).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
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

			// Empty or null text gives null for Nullable<DateTime> and DateTime.MinValue
			// otherwise, rather than an exception.
			if (string.IsNullOrEmpty(s))
			{
				if (Nullable.GetUnderlyingType(type) != null)
				{ // for Nullable types, a null string means actually null
					return null;
				}
				return DateTime.MinValue;
			}

			// ParseExact throws FormatException for any text not exactly in DATE_FORMAT, such as a
			// single-digit month.
			return DateTime.ParseExact(s, DATE_FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
