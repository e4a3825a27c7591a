/*
 * Writes ArrayList, Queue and Stack contents as a run of Item elements and rebuilds the collection
 * from them. Each item is written by the handler for its own runtime type, and a null item gets
 * the handler chosen for a null type. On reading, the collection is created with its parameterless
 * constructor. Each item is then added with Add, Enqueue or Push, picked by exact type match. A
 * Stack is then rebuilt once more so its top is the same element as before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections
{
    /// <summary>
    /// Handles the serialization of IList objects
    /// </summary>
    public class ListSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        #region Inner classes
        public class XML : AbstractAutoXmlSerializerHandler.XML
        {
            public const string ITEM = "Item";
        }
        #endregion // Inner classes

        #region Serialization
        /// <summary>
        /// Matches are exact types only, and Deserialize relies on that when choosing the add
        /// method.
        /// </summary>
        public override Type[] HandledClasses
        {
            get
            {
                return new Type[]
                {
                    typeof(ArrayList),
                    typeof(Queue),
                    typeof(Stack)
                };
            }
        }

        public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            XmlNode node = ownerDocument.CreateElement(nodeName);
            SetMetadata(node, property, expectedType, value, options);

            if (value == null) return node;

            // Queue and Stack enumerate in dequeue and pop order, so a Stack comes out top first;
            // Deserialize turns it back.
            IEnumerator it = ((IEnumerable)value).GetEnumerator();
            while (it.MoveNext())
            {
                object o = it.Current;
                Type t = (o != null ? o.GetType() : null);
                // When the item is null, t is null and the handler is looked up for a null type.
                IAutoXmlSerializerHandler ser = AutoXmlSerializer.GetBestSerializerHandler(t);

                // Serialized item...
                XmlNode xml = ser.Serialize(ownerDocument, XML.ITEM, null, null, o, options);
                node.AppendChild(xml);
            }

            return node;
        }
        #endregion // Serialization

        #region Deserialization
        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) return null;

            ConstructorInfo ci = type.GetConstructor(new Type[0]);
            // Invoke(null) calls the parameterless constructor found just above.
            object o = ci.Invoke(null);
            
            // Get the methods needed...
            MethodInfo mi = null;
            if (type == typeof(ArrayList)) mi = type.GetMethod("Add");
            else if (type == typeof(Queue)) mi = type.GetMethod("Enqueue");
            else if (type == typeof(Stack)) mi = type.GetMethod("Push");

            foreach (IXmlSourceProvider xml in xmlSource.GetChildren())
            {
                // Null items are added as null without looking up a handler, so Queue and
                // ArrayList keep their nulls in position.
                if(xml.IsNull == true)
                {
                    // Add null to the set...
                    mi.Invoke(o, new object[] { null });
                    continue;
                }

                Type elementType = GetTypeFromClassname(xml);
                // No default handler is supplied, so each item is read using only the type
                // recorded on its own element.
                IAutoXmlSerializerHandler itemHandler = AutoXmlSerializer.GetBestSerializerHandler(xml, null, elementType);
                
                // Add deserialized item...
                mi.Invoke(o, new object[] { itemHandler.Deserialize(elementType, xml, options) });
            }

            // The items came top first, so pushing them turned the Stack over; a Stack built
            // from it pushes them back.
            if (type == typeof(Stack)) o = new Stack((Stack)o);

            // Trace: a Stack pushed 1, 2, 3 is written as 3, 2, 1. Pushing those items gives a top
            // of 1, and copying that Stack puts 3 back on top.
            return o;
        }
        #endregion
    }
}
