/*
 * Converts List<T>, Queue<T> and Stack<T> instances to an XML element with one Item child per
 * entry, and rebuilds them from such XML. Each entry goes to the handler that
 * AutoXmlSerializer.GetBestSerializerHandler picks for the declared element type, or for the
 * entry's runtime type when it differs, so subclass instances keep their own handler.
 * Deserialization calls the type's parameterless constructor and adds children through Add,
 * Enqueue or Push, found by reflection. At the end it reverses a stack so its order matches the
 * source.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic
{
  public class GenericListSerializerHandler : AbstractAutoXmlSerializerHandler
  {
    public class XML: AbstractAutoXmlSerializerHandler.XML
    {
      public const string ITEM = "Item";
    }

    public override Type[] HandledClasses
    {
      get
      {
        return new Type[] { typeof(List<>), typeof(Queue<>), typeof(Stack<>) };
      }
    }

    public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
    {
      XmlNode result = ownerDocument.CreateElement(nodeName);
      // Metadata goes on before the null check, so a null collection still produces an element
      // rather than nothing.
      SetMetadata(result, property, expectedType, value, options);

      if (value == null)
      {
        return result;
      }

      Type realType = value.GetType();
      if (!realType.IsGenericType)
      {
        return null;
      }

      Type elemType = realType.GetGenericArguments()[0];

      IAutoXmlSerializerHandler elemHandler = AutoXmlSerializer.GetBestSerializerHandler(elemType);
      foreach (var item in (System.Collections.IEnumerable) value)
      {
        Type nElemType = elemType;
        IAutoXmlSerializerHandler nElemHandler = elemHandler;
        Type itemType = item == null ? null : item.GetType();
        // The handler is chosen per item: in a List<object> holding a string, the string's own
        // handler is used, while null items keep the element-type handler.
        if (item != null && !elemType.Equals(itemType))
        {
          nElemType = itemType;
          nElemHandler = AutoXmlSerializer.GetBestSerializerHandler(nElemType);
        }
        // The declared element type, not the item's runtime type, is passed as expectedType; the
        // runtime type only selects the handler.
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

      ConstructorInfo ctor = realType.GetConstructor(new Type[] { });
      // Each of the three handled types has a public parameterless constructor, so this yields an
      // empty collection to fill.
      object result = ctor.Invoke(null);
      MethodInfo addMethod = null;
      // The insertion method depends on the generic definition: Add for lists, Enqueue for queues,
      // Push for stacks. Lists and queues enumerate front to back, so re-adding in document order
      // restores them.
      Type realTypeGenDef = realType.GetGenericTypeDefinition();
      if (realTypeGenDef == typeof(List<>))
      {
        addMethod = realType.GetMethod("Add");
      }
      else if (realTypeGenDef == typeof(Queue<>))
      {
        addMethod = realType.GetMethod("Enqueue");
      }
      else if (realTypeGenDef == typeof(Stack<>))
      {
        addMethod = realType.GetMethod("Push");
      }

      Type elemType = realType.GetGenericArguments()[0];
      IAutoXmlSerializerHandler elemHandler = AutoXmlSerializer.GetBestSerializerHandler(elemType);
      foreach (IXmlSourceProvider elemChild in xmlSource.GetChildren())
      {
        // IsNull is nullable. Only an explicit true stores null; a missing or unparsable attribute
        // falls through to normal deserialization.
        if (elemChild.IsNull != null && elemChild.IsNull.Value)
        {
          addMethod.Invoke(result, new object[] { null });
          continue;
        }

        Type nElemType = elemType;
        IAutoXmlSerializerHandler nElemHandler = elemHandler;
        if (!string.IsNullOrEmpty(elemChild.ClassName))
        {
          try
          {
            nElemType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(elemChild);
          }
          catch (Exception e)
          {
            // A failure whose message starts with the not-found prefix is a type-load problem
            // governed by ThrowTypeLoadExceptions; any other failure is governed by
            // ThrowUnexpectedExceptions. When neither rethrows, a null takes the slot so the item
            // count still matches the XML children.
            if (e.Message.StartsWith("Could not find type: \""))
            {
              if (options.ThrowTypeLoadExceptions)
              {
                throw;
              }
            }
            else
            {
              if (options.ThrowUnexpectedExceptions)
              {
                throw;
              }
            }
            //Unable to find the type class, so just deserialize as a null
            addMethod.Invoke(result, new object[] { null });
            continue;
          }

          // A named type must be assignable to the element type. For example, a class name of
          // System.Int32 inside a List<string> is rejected and either throws or stores null,
          // depending on ThrowIncompatibleTypeExceptions.
          if (!elemType.IsAssignableFrom(nElemType))
          {
            if (options.ThrowIncompatibleTypeExceptions)
            {
              throw new AutoSerializerException(String.Format("Type \"{0}\" is not compatible with element type \"{1}\"", elemChild.ClassName, elemType.AssemblyQualifiedName));
            }
            addMethod.Invoke(result, new object[] { null });
            continue;
          }

          if (!elemType.Equals(nElemType))
          {
            nElemHandler = AutoXmlSerializer.GetBestSerializerHandler(nElemType);
          }
        }

        addMethod.Invoke(result, new object[] { nElemHandler.Deserialize(nElemType, elemChild, options) });
      }

      // Enumerating a stack runs from top to bottom, so the items were pushed here in reverse.
      // Example: pushes 1,2,3 serialize as 3,2,1; pushing those leaves 1 on top; popping
      // everything into a fresh stack pushes 1,2,3 again, with 3 on top.
      if (realTypeGenDef == typeof(Stack<>))
      {
        //Pretty weird, but since everything's in the wrong order, so we need to re-add everything in the opposite order
        MethodInfo popMethod = realType.GetMethod("Pop");
        PropertyInfo countProperty = realType.GetProperty("Count");
        object newStack = ctor.Invoke(null);
        while ((int) countProperty.GetValue(result, null) > 0)
        {
          object item = popMethod.Invoke(result, null);
          addMethod.Invoke(newStack, new object[] { item });
        }
        result = newStack;
      }

      return result;
    }
  }
}
