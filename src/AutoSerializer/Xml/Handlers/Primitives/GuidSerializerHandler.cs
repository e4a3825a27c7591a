/*
 * Writes a Guid as element text in its default string form, 32 hex digits in hyphenated groups,
 * and parses that text back with the Guid string constructor. The element path and the
 * plain-string path share the Serialize and Deserialize(Type, string) overloads.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
  public class GuidSerializerHandler: AbstractAutoXmlSerializerHandler
  {
    public override Type[] HandledClasses
    {
      get
      {
        return new Type[] { typeof(Guid) };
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

      result.InnerText = Serialize(value);
      return result;
    }

    public override string Serialize(object value)
    {
      if (value == null) { return null; }
      return value.ToString();
    }

    public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
    {
      Type realType;
      if (!DeserializeCheck(expectedType, xmlSource, options, out realType))
      {
        return null;
      }
      return Deserialize(realType, xmlSource.TextContent, options);
    }

    public override object Deserialize(Type type, string s, DeserializationOptions options)
    {
      if (type == null) { throw new ArgumentNullException("type"); }

      // A mismatched type throws only when ThrowIncompatibleTypeExceptions is set; otherwise null
      // is returned.
      if (!CanHandle(type))
      {
        if (options.ThrowIncompatibleTypeExceptions)
        {
          throw new AutoSerializerException(String.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
        }
        return null;
      }

      // Empty or missing text returns null, not Guid.Empty.
      if (string.IsNullOrEmpty(s))
      {
        return null;
      }

      // Malformed text makes the constructor throw a FormatException, which nothing here catches.
      return new Guid(s);
    }
  }
}
