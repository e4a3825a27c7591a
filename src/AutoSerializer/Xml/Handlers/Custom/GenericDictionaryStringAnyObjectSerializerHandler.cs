/*
 * Maps a Dictionary whose key type is string to XML. Each key becomes the name of a child element,
 * and each value is written by the handler picked for its own runtime type. Because values can be
 * of any class, Deserialize reads each child's type from its class-name data and chooses a handler
 * per child. The type test lives in CanHandle, which accepts only closed Dictionary<string, X>
 * types, while IsHandledClassDefault reports false and HandledClasses is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
	public class GenericDictionaryStringAnyObjectSerializerHandler : AbstractAutoXmlSerializerHandler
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
                return new Type[] { };
			}
		}
        public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            XmlNode node = ownerDocument.CreateElement(nodeName);
            SetMetadata(node, property, expectedType, value, options);
            if (value == null)
            {
                return node;
            }
            
            // get the underlying collection of generic type
            IEnumerator enumerator = ((IEnumerable)value).GetEnumerator();
            
            // iterate through the collection (IEnumerable => IEnumerator)
            Type kvpType = null;
            PropertyInfo kvpKeyProp = null;
            PropertyInfo kvpValProp = null;
            while (enumerator.MoveNext())
            {
                object kvpObj = enumerator.Current;
                // The Key and Value accessors are looked up once, from the first entry's runtime
                // type, and reused for every later entry.
                if (kvpType == null)
                {
                    kvpType = kvpObj.GetType();
                    kvpKeyProp = kvpType.GetProperty("Key");
                    kvpValProp = kvpType.GetProperty("Value");
                }

                // The cast holds because CanHandle admits only string keys.
                string key = (string)kvpKeyProp.GetValue(kvpObj, null);
                object valObj = kvpValProp.GetValue(kvpObj, null);
                if (valObj == null)
                {
                    // Keys are made legal element names by XmlConvert.EncodeLocalName; for
                    // example, a key "my key" becomes the element my_x0020_key, and Deserialize
                    // reverses this with DecodeName.
                    XmlNode objNode = ownerDocument.CreateElement(XmlConvert.EncodeLocalName(key));
                    // A null value gets an element with metadata only, since no handler can be
                    // chosen from a null object.
                    SetMetadata(objNode, null, null, valObj, options);
                    node.AppendChild(objNode);
                }
                else
                {
                    // The handler follows the value's runtime type, so values of mixed types in
                    // one dictionary each keep their own form.
                    IAutoXmlSerializerHandler valHandler = AutoXmlSerializer.GetBestSerializerHandler(valObj);
                    XmlNode objNode = valHandler.Serialize(ownerDocument, XmlConvert.EncodeLocalName(key), null, null, valObj, options);
                    node.AppendChild(objNode);
                }
            }

            return node;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type = null;
            if (!this.DeserializeCheck(expectedType, xmlSource, options, out type))
            {
                return null;
            }
            
            ConstructorInfo ctor = type.GetConstructor(new Type[] { });
            object obj = ctor.Invoke(null);
            MethodInfo miAdd = type.GetMethod("Add");

            string key;
            object val;
            foreach (IXmlSourceProvider child in xmlSource.GetChildren())
            {
                key = XmlConvert.DecodeName(child.ElementName);
                val = null;
                Type subType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(child);
                // A child with resolvable class data is deserialized as that type, and a child
                // marked null adds a null entry; any other child is skipped without error.
                if (subType != null)
                {
                    IAutoXmlSerializerHandler subhandler = AutoXmlSerializer.GetBestSerializerHandler(child, null, null);
                    val = subhandler.Deserialize(subType, child, options);
                    // Two children with the same element name decode to the same key, and Add
                    // throws on the second.
                    miAdd.Invoke(obj, new object[] { key, val });
                }
                else if (child.IsNull == true)
                {
                    miAdd.Invoke(obj, new object[] { key, null });
                }
            }
            return obj;
        }

        /// <summary>
        /// Accepts only closed Dictionary&lt;string, X&gt; for any X; a type derived from
        /// Dictionary fails either the generic test or the generic-definition test.
        /// </summary>
        public override bool CanHandle(Type t)
        {
            if (!t.IsGenericType)
            {
                return false;
            }
            Type genericDefinition = t.GetGenericTypeDefinition();
            if (genericDefinition != typeof(Dictionary<,>))
            {
                return false;
            }
            Type[] args = t.GetGenericArguments();
            if (args.Length != 2 || args[0] != typeof(string))
            {
                return false;
            }
            return true;
        }
	}
}
