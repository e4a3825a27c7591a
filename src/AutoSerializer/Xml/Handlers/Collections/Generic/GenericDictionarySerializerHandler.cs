/*
 * Converts Dictionary<,> instances to and from XML, with one child element per entry. Serialize
 * writes a container element, then hands every entry to the registered
 * GenericKeyValuePairSerializerHandler under the element name KeyValuePair. Deserialize runs the
 * reverse. It resolves the concrete dictionary type and builds an empty instance. It lets the pair
 * handler rebuild each child as a KeyValuePair<K,V>, then reads Key and Value by reflection and
 * passes them to the instance's Add method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic
{
    public class GenericDictionarySerializerHandler : AbstractAutoXmlSerializerHandler
    {
        public override System.Xml.XmlNode Serialize(System.Xml.XmlDocument ownerDocument, string nodeName, PropertyInfo property, System.Type expectedType, object value, SerializationOptions options)
        {
            XmlNode node = ownerDocument.CreateElement(nodeName);
            // Metadata is written before the null check, so a null dictionary still yields an
            // element that carries it, just with no children.
            SetMetadata(node, property, expectedType, value, options);
            if (value == null)
            {
                return node;
            }
            
            // get the underlying collection of generic type
            IEnumerator enumerator = ((IEnumerable)value).GetEnumerator();
            // The runtime type of the first non-null entry is reused as the expected type for all
            // later entries; entries before it are serialized with a null type.
            Type kvpType = null;
            // The pair handler is fetched once from the registry and shared by every entry.
            IAutoXmlSerializerHandler kvpHandler = AutoXmlSerializer.GetSerializerHandler(typeof(GenericKeyValuePairSerializerHandler));

            // iterate through the collection (IEnumerable => IEnumerator)
            while (enumerator.MoveNext())
            {
                object kvpObj = enumerator.Current;
                if (kvpType == null && kvpObj != null)
                {
                    kvpType = enumerator.Current.GetType();
                }
                node.AppendChild(kvpHandler.Serialize(ownerDocument, XML.KEYVALUEPAIR, null, kvpType, kvpObj, options));
            }

            return node;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type = null;
            // DeserializeCheck resolves the concrete type into type; when it returns false the
            // method stops with null.
            if (!this.DeserializeCheck(expectedType, xmlSource, options, out type))
            {
                return null;
            }
            
            // The dictionary type needs a public parameterless constructor, and its Add(key,
            // value) method is found by name.
            ConstructorInfo ctor = type.GetConstructor(new Type[] { });
            object obj = ctor.Invoke(null);
            MethodInfo miAdd = type.GetMethod("Add");

            Type kType = type.GetGenericArguments()[0];
            Type vType = type.GetGenericArguments()[1];

            Type kvpDecType = null;
            PropertyInfo kvpKeyProperty = null;
            PropertyInfo kvpValueProperty = null;

            // Builds the closed pair type by name: for Dictionary<string,int> the string is
            // System.Collections.Generic.KeyValuePair`2 followed by [[string's assembly-qualified
            // name],[int's assembly-qualified name]], which Type.GetType resolves to
            // KeyValuePair<string,int>.
            kvpDecType = Type.GetType(string.Format("{0}[[{1}],[{2}]]", typeof(System.Collections.Generic.KeyValuePair<,>).FullName, kType.AssemblyQualifiedName, vType.AssemblyQualifiedName));
            kvpKeyProperty = kvpDecType.GetProperty("Key");
            kvpValueProperty = kvpDecType.GetProperty("Value");

            IAutoXmlSerializerHandler kvpHandler = AutoXmlSerializer.GetSerializerHandler(typeof(GenericKeyValuePairSerializerHandler));
            IAutoXmlSerializerHandler kvpProcessedHandler;
            Type kvpProcessedType;
            PropertyInfo kvpProcessedKeyProperty;
            PropertyInfo kvpProcessedValueProperty;
            Type kvpSubtype;
            
            // Each child starts again from the declared pair type, handler and properties, so an
            // override chosen for one child does not carry to the next.
            foreach (IXmlSourceProvider node in xmlSource.GetChildren())
            {
                kvpProcessedHandler = kvpHandler;
                kvpProcessedType = kvpDecType;
                kvpProcessedKeyProperty = kvpKeyProperty;
                kvpProcessedValueProperty = kvpValueProperty;
                kvpSubtype = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(node);
                // A handler is picked for a different class only when the declared pair type is
                // not sealed and the child names another class; Key and Value are then read
                // through that class's properties.
                if (!kvpDecType.IsSealed && kvpSubtype != null && !kvpSubtype.Equals(kvpDecType))
                {
                    kvpProcessedHandler = AutoXmlSerializer.GetBestSerializerHandler(node, kvpHandler, kvpSubtype);
                    kvpProcessedType = kvpSubtype;
                    kvpProcessedKeyProperty = kvpSubtype.GetProperty("Key");
                    kvpProcessedValueProperty = kvpSubtype.GetProperty("Value");
                }
                object kvp = kvpProcessedHandler.Deserialize(kvpProcessedType, node, options);
                // Children that deserialize to null are skipped; a key that repeats in the XML
                // makes Dictionary.Add throw, surfacing through Invoke as a
                // TargetInvocationException.
                if (kvp != null)
                {
                    object key = kvpProcessedKeyProperty.GetValue(kvp, null);
                    object val = kvpProcessedValueProperty.GetValue(kvp, null);
                    miAdd.Invoke(obj, new object[] { key, val });
                }
            }
            return obj;
        }

        public override Type[] HandledClasses
        {
            get
            {
                // Lists the open generic definition rather than any closed Dictionary type.
                return new Type[] { typeof(Dictionary<,>) };
            }
        }


        public class XML : AbstractAutoXmlSerializerHandler.XML
        {
            /// <summary>
            /// Element name given to every entry that Serialize writes.
            /// </summary>
            public const string KEYVALUEPAIR = "KeyValuePair";
        }
    }
}
