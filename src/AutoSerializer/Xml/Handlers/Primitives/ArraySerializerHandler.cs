/*
 * Converts arrays with a single element type to XML and back. Byte arrays are stored as one Base64
 * text node. Any other array becomes one Item child per element, each written by the handler for
 * the declared element type or, when an element's runtime type differs, by the handler for that
 * runtime type. Deserialization gathers children into a list first, because the length is unknown
 * until all are read, then builds an array of that length and copies the values in.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
  public class ArraySerializerHandler : AbstractAutoXmlSerializerHandler
  {
    public class XML : AbstractAutoXmlSerializerHandler.XML
    {
      public const string ITEM = "Item";
    }

    public override Type[] HandledClasses
    {
      get
      {
        return new Type[] { typeof(Array) };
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

      Type realType = value.GetType();
      // A value with no element type yields only the element carrying its metadata.
      if (!realType.HasElementType)
      {
        return result;
      }

      Type elemType = realType.GetElementType();

      IAutoXmlSerializerHandler elemHandler = AutoXmlSerializer.GetBestSerializerHandler(elemType);

      if (elemType == typeof(System.Byte))
      {
        // Example: the bytes {1, 2, 3} become the text AQID, and an empty byte array becomes empty
        // text.
        result.InnerText = Convert.ToBase64String((byte[]) value);
        return result;
      }

      foreach (var item in (System.Collections.IEnumerable) value)
      {
        Type nElemType = elemType;
        IAutoXmlSerializerHandler nElemHandler = elemHandler;
        Type itemType = item == null ? null : item.GetType();
        if (item != null && !elemType.Equals(itemType))
        {
          nElemType = itemType;
          nElemHandler = AutoXmlSerializer.GetBestSerializerHandler(nElemType);
        }
        XmlNode itemNode = nElemHandler.Serialize(ownerDocument, XML.ITEM, null, elemType, item, options);
        result.AppendChild(itemNode);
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

      Type elemType = realType.GetElementType();

      if (elemType == typeof(System.Byte))
      {
        // Empty or missing text returns null, so an empty byte array comes back as null rather
        // than as a zero-length array.
        if (!string.IsNullOrEmpty(xmlSource.TextContent))
        {
          return Convert.FromBase64String(xmlSource.TextContent);
        }
        else
        {
          return null;
        }
      }

      IAutoXmlSerializerHandler elemHandler = AutoXmlSerializer.GetBestSerializerHandler(elemType);
      List<object> objList = new List<object>();
      foreach (var childSource in xmlSource.GetChildren())
      {
        Type nElemType = elemType;
        IAutoXmlSerializerHandler nElemHandler = elemHandler;
        if (!string.IsNullOrEmpty(childSource.ClassName))
        {
          // No try/catch surrounds this lookup, so any exception it raises propagates whatever the
          // options say.
          nElemType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(childSource);
          if (!elemType.IsAssignableFrom(nElemType))
          {
            if (options.ThrowIncompatibleTypeExceptions)
            {
              throw new AutoSerializerException(String.Format("Type \"{0}\" is not compatible with element type \"{1}\"", childSource.ClassName, elemType.AssemblyQualifiedName));
            }
            // A rejected element keeps its slot as null so the indices line up with the XML
            // children.
            objList.Add(null);
            continue;
          }
          if (!elemType.Equals(nElemType))
          {
            nElemHandler = AutoXmlSerializer.GetBestSerializerHandler(nElemType);
          }
        }
        objList.Add(nElemHandler.Deserialize(nElemType, childSource, options));
      }

      // Array types expose a constructor taking the length, as in new int[n], which is invoked
      // here with the gathered count.
      ConstructorInfo c = realType.GetConstructor(new Type[] { typeof(int) });
      Array result = (Array) c.Invoke(new object[] { objList.Count });
      for (int i = 0; i < objList.Count; i++)
      {
        result.SetValue(objList[i], i);
      }
      return result;
    }
  }
}
