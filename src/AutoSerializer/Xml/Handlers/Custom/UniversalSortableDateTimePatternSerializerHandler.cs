/*
 * Writes DateTime values as text in the invariant culture's universal sortable pattern and parses
 * them back with the same pattern. It builds on the string handler's text form, and
 * IsHandledClassDefault reports false.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Globalization;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
	public class UniversalSortableDateTimePatternSerializerHandler : AutoSerializer.Xml.Handlers.Primitives.StringSerializerHandler
	{

		public override bool IsHandledClassDefault
		{
			get
			{
				return false;
			}
		}
		
		public override Type[] HandledClasses
		{
			get
			{
				return new Type[] { typeof(DateTime) };
			}
		}
		
		public override string Serialize(object value)
		{
			DateTime d = (DateTime)value;
			// Local times are shifted to UTC before formatting, while Utc and Unspecified values
			// are written unchanged; the pattern stops at whole seconds, so fractions are dropped.
			if (d.Kind == DateTimeKind.Local)
			{
				d = d.ToUniversalTime();
			}
			return d.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture);
		}

        public override object Deserialize(Type type, string s, DeserializationOptions options)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (!this.CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions)
                {
                    throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                }
                return null;
            }
			// Empty or missing text yields null for a Nullable type and DateTime's default value
			// otherwise.
			if (string.IsNullOrEmpty(s))
			{
				if (Nullable.GetUnderlyingType(type) != null)
				{
					return null;
				}
				return default(DateTime);
			}
            // ParseExact throws FormatException for text that does not match the pattern exactly.
            return DateTime.ParseExact(s, CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture);
		}
		
	}
}
