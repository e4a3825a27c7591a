/*
 * Writes a KeyValuePair as an element holding a Key child and a Value child, and rebuilds the pair
 * from such an element. For each side it asks AutoXmlSerializer for the handler of the pair's
 * generic argument type, switching to the handler of the runtime or recorded type only when the
 * argument type is not sealed. Serialize passes the declared argument type as the expected type
 * even when the runtime handler is used. Deserialize accepts the two children in any order and
 * builds the pair through its two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic
{
    /// <summary>
    /// Handles the serialization of KeyValuePair objects
    /// </summary>
    public class GenericKeyValuePairSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        #region Inner classes
        /// <summary>
        /// Element names used by this handler; it also inherits the names defined for dictionary
        /// handling.
        /// </summary>
        public class XML : GenericDictionarySerializerHandler.XML
        {
            public const string KEY = "Key";

            public const string VALUE = "Value";
        }
        #endregion // Inner classes
        #region Serialization
        /// <summary>
        /// Lists the open generic definition, so every closed KeyValuePair type is handled here.
        /// </summary>
        public override Type[] HandledClasses
        {
            get
            {
                return new Type[]
                {
                    typeof (KeyValuePair<,>)
                };
            }
        }

        public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            XmlNode node = ownerDocument.CreateElement(nodeName);
            SetMetadata(node, property, expectedType, value, options);

            // A null pair still yields an element carrying its metadata, but with no children.
            if (value == null) return node;

            Type type = value.GetType();
            if (!type.IsGenericType) return node;

            // Serialize the key and value...
            Type expectedK = type.GetGenericArguments()[0];
            // For a pair of type KeyValuePair<object, string>, expectedK is object and expectedV
            // is string.
            Type expectedV = type.GetGenericArguments()[1];

            // At this point we have the expected types of the key and value of the pair...
            // Convert to the most specialized handler...
            IAutoXmlSerializerHandler keyHandler = AutoXmlSerializer.GetBestSerializerHandler(expectedK);
            // These default handlers are kept unless the runtime object turns out to be of a
            // different, more derived type.
            IAutoXmlSerializerHandler valHandler = AutoXmlSerializer.GetBestSerializerHandler(expectedV);

            Type k = expectedK;
            Type v = expectedV;
            IAutoXmlSerializerHandler kh = keyHandler;
            IAutoXmlSerializerHandler vh = valHandler;

            // Get actual key and value...
            object keyInstance = type.InvokeMember("get_Key", BindingFlags.InvokeMethod, null, value, null);
            // The pair's type is only known at run time, so the Key and Value getters are called
            // through reflection.
            object valueInstance = type.InvokeMember("get_Value", BindingFlags.InvokeMethod, null, value, null);

            // Now find the handler of the class of the object returned...
            if (!expectedK.IsSealed && keyInstance != null && !expectedK.Equals(keyInstance.GetType()))
            {
                k = keyInstance.GetType();
                // With expectedK of type object and a key of "abc", the key is written by the
                // handler for string. A sealed type such as string is never replaced this way.
                kh = AutoXmlSerializer.GetBestSerializerHandler(k);
            }

            // Set key element...
            node.AppendChild(kh.Serialize(ownerDocument, XML.KEY, null, expectedK, keyInstance, options));

            // Now find the handler of the class of the object returned...
            if (!expectedV.IsSealed && valueInstance != null && !expectedV.Equals(valueInstance.GetType()))
            {
                v = valueInstance.GetType();
                vh = AutoXmlSerializer.GetBestSerializerHandler(v);
            }

            // Set value element...
            node.AppendChild(vh.Serialize(ownerDocument, XML.VALUE, null, expectedV, valueInstance, options));
            
            return node;
        }
        #endregion // Serialization
        #region Deserialization
        /// <summary>
        /// Any child other than Key or Value throws. If a Key or Value child appears twice, the
        /// later one wins.
        /// </summary>
        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type;
            // Returns null when DeserializeCheck rejects the input; otherwise type holds the
            // closed pair type to build.
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) return null;

            Type kt = type.GetGenericArguments()[0];
            Type vt = type.GetGenericArguments()[1];

            IAutoXmlSerializerHandler kh = AutoXmlSerializer.GetBestSerializerHandler(kt);
            IAutoXmlSerializerHandler vh = AutoXmlSerializer.GetBestSerializerHandler(vt);

            object key = null;
            object value = null;
            foreach (IXmlSourceProvider xml in xmlSource.GetChildren())
            {
                if(XML.KEY != xml.ElementName && XML.VALUE != xml.ElementName)
                {
                    throw new AutoSerializerException(string.Format("Unexpected element \"{0}\"", xml.ElementName));
                }

                bool isKey = (XML.KEY == xml.ElementName);
                Type t = (isKey ? kt : vt);
                Type actual = t;
                IAutoXmlSerializerHandler h = (isKey ? kh : vh);
                IAutoXmlSerializerHandler actualHandler = h;
                // This is the type recorded on the child element. When it is null, or equal to the
                // declared argument type, the default handler is used.
                Type elementType = GetTypeFromClassname(xml);

                // Only on interfaces and explicit conversions using the "type" attribute...
                if (!t.IsSealed && elementType != null && !elementType.Equals(t))
                {
                    actual = elementType;
                    // The default handler for the side is passed in together with the recorded
                    // type when choosing a handler.
                    actualHandler = AutoXmlSerializer.GetBestSerializerHandler(xml, h, elementType);
                }

                if (isKey)
                {
                    key = actualHandler.Deserialize(actual, xml, options);
                }
                else
                {
                    value = actualHandler.Deserialize(actual, xml, options);
                }
            }

            // If generic, instantiate with constructor using parameters in same order as
            // generic arguments
            ConstructorInfo ci = type.GetConstructor(new Type[] { kt, vt });

            // A missing Key or Value child leaves null in that argument slot.
            return ci.Invoke(new object[] { key, value });
        }
        #endregion // Deserialization
    }
}
