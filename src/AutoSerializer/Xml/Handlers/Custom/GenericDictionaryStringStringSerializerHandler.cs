/*
 * Serializes a Dictionary<string, string> as one child element per entry, named after the key and
 * holding the value as text. It reads the dictionary back by pairing each child's decoded element
 * name with its text. Keys pass through XmlConvert.EncodeLocalName and DecodeName, so a key such
 * as "my key" becomes the element my_x0020_key and comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
  public class GenericDictionaryStringStringSerializerHandler: AbstractAutoXmlSerializerHandler
  {
    public override Type[] HandledClasses
    {
      get
      {
        return new Type[] { typeof(Dictionary<string, string>) };
      }
    }

    public override bool IsHandledClassDefault
    {
      // 2012-08-18: changed to false to now allow custom handlers why not?
      get { return false; }
    }

    public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
    {
      XmlNode result = ownerDocument.CreateElement(nodeName);
      SetMetadata(result, property, expectedType, value, options);

      if (value == null)
      {
        return result;
      }

      foreach (KeyValuePair<string, string> kvp in ((System.Collections.IEnumerable) value))
      {
        XmlNode elemNode = ownerDocument.CreateElement(XmlConvert.EncodeLocalName(kvp.Key));
        elemNode.InnerText = kvp.Value;
        result.AppendChild(elemNode);
      }

      return result;
    }

    public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
    {
      Type realType;
      if (!DeserializeCheck(expectedType, xmlSource, options, out realType))
      {
        return null;
      }

      ConstructorInfo ctor = realType.GetConstructor(new Type[] { });
      object result = ctor.Invoke(null);

      MethodInfo addMethod = realType.GetMethod("Add");
      foreach (IXmlSourceProvider elemChild in xmlSource.GetChildren())
      {
        string key = XmlConvert.DecodeName(elemChild.ElementName);
        string val = elemChild.TextContent;
        // Entries go in through the dictionary's Add via reflection, so a repeated element name
        // makes Add throw, wrapped in a TargetInvocationException.
        addMethod.Invoke(result, new object[] { key, val });
      }
      return result;
    }
  }
}
