/*
 * Stores a DateTime in a ticks attribute that holds DateTime.ToBinary as a decimal integer string,
 * and reads it back with DateTime.FromBinary. ToBinary packs the Kind along with the ticks, so
 * Utc, Local and Unspecified values keep their Kind on the way back. The element form and the
 * plain-string form share the same Serialize and Deserialize(Type, string) overloads.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
  public class DateTimeSerializerHandler : AbstractAutoXmlSerializerHandler
  {
    public class XML : AbstractAutoXmlSerializerHandler.XML
    {
      public class ATTR : AutoXmlSerializer.XML.ATTR
      {
        public const string TICKS = "ticks";
      }
    }

    public override Type[] HandledClasses
    {
      get
      {
        return new Type[] { typeof(DateTime) };
      }
    }

    public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
    {
      XmlNode result = ownerDocument.CreateElement(nodeName);
      SetMetadata(result, property, expectedType, value, options);

      if (value == null)
      {
        return result;
      }

      AbstractAutoXmlSerializerHandler.SetAttr(result, XML.ATTR.TICKS, Serialize(value));
      return result;
    }

    public override string Serialize(object value)
    {
      if (value == null) { return null; }
      return ((DateTime)value).ToBinary().ToString();
    }

    public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
    {
      Type realType;
      if (!DeserializeCheck(expectedType, xmlSource, options, out realType))
      {
        return null;
      }

      // An absent ticks attribute passes null to the string overload.
      return Deserialize(realType, xmlSource.Attributes.ContainsKey(XML.ATTR.TICKS) ? xmlSource.Attributes[XML.ATTR.TICKS] : null, options);
    }

    public override object Deserialize(Type type, string s, DeserializationOptions options)
    {
      if (type == null) { throw new ArgumentNullException("type"); }

      // A type that CanHandle rejects throws only when ThrowIncompatibleTypeExceptions is set;
      // otherwise null is returned.
      if (!CanHandle(type))
      {
        if (options.ThrowIncompatibleTypeExceptions)
        {
          throw new AutoSerializerException(String.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
        }
        return null;
      }

      long ticks = 0;
      if (MyExtensions.Long_TryParse(s, out ticks))
      {
        return DateTime.FromBinary(ticks);
      }

      // A string the parse rejects yields DateTime.MinValue rather than null, so a bad attribute
      // reads the same as a stored MinValue.
      return DateTime.MinValue;
    }
  }
}
