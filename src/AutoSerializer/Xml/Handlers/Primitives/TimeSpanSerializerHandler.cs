/*
 * Writes a TimeSpan as its tick count in decimal text and reads it back. One second, for example,
 * is written as "10000000". It inherits from the DateTime handler but replaces its Serialize and
 * Deserialize.
 */
using System;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
    /// <summary>
    /// Serializes TimeSpan objects as ticks (using the DateTime protocol).
    /// </summary>
    public class TimeSpanSerializerHandler : DateTimeSerializerHandler
    {
        public override Type[] HandledClasses
        {
            get
            {
                return new Type[]
                {
                    typeof (TimeSpan)
                };
            }
        }

        public override string Serialize(object value)
        {
            // A null value gives null text, not "0".
            if (value == null) return null;

            return ((TimeSpan)value).Ticks.ToString();
        }

        public override object Deserialize(Type type, string s, DeserializationOptions options)
        {
            if (type == null) throw new ArgumentNullException("type");

            // An unsupported type throws only when options ask for it; otherwise it yields null.
            if (!CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions)
                {
                    throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                }
                else
                {
                    return null;
                }
            }

            long ticks;
            if (MyExtensions.Long_TryParse(s, out ticks))
            {
                return new TimeSpan(ticks);
            }
            
            // Text that Long_TryParse rejects comes back as a zero TimeSpan, not null.
            return default(TimeSpan);
        }
    }
}
