/*
 * Serializes bool values as a value attribute on their element and parses that attribute back. The
 * node-level Deserialize looks up the attribute and forwards its text to the string-level
 * overload. That overload checks the type and does the parsing.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
    public class BoolSerializerHandler : AbstractAutoXmlSerializerHandler
    {
		public override Type[] HandledClasses
		{
			get
			{
				return new Type[] { typeof(bool) };
			}
		}

        public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            XmlNode node = ownerDocument.CreateElement(nodeName);
            SetMetadata(node, property, expectedType, value, options);
            // A null value leaves the element without a value attribute.
            if (value == null)
            {
                return node;
            }

            SetAttr(node, XML.ATTR.VALUE, this.Serialize(value));
            return node;
        }

		public override string Serialize(object value)
		{
            if (value == null)
            {
                return null;
            }
			// bool.ToString gives True or False.
			return value.ToString();
		}

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type = null;
            if (!this.DeserializeCheck(expectedType, xmlSource, options, out type))
            {
                return null;
            }
            // A missing attribute passes null on to the string overload.
            return this.Deserialize(type, xmlSource.Attributes.ContainsKey(XML.ATTR.VALUE) ? xmlSource.Attributes[XML.ATTR.VALUE] : null, options);
        }

		public override object Deserialize(Type type, string s, DeserializationOptions options)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // An unsupported type throws only when the options ask for it, and otherwise yields
            // null.
            if (!this.CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions)
                {
                    throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                }
                return null;
            }
			bool v = false;
			// Text that MyExtensions.Bool_TryParse rejects yields null, not false.
			if (MyExtensions.Bool_TryParse(s, out v))
			{
				return v;
			}
            return null;
        }

        public class XML : AbstractAutoXmlSerializerHandler.XML
        {
            public class ATTR : AutoXmlSerializer.XML.ATTR
            {
				/// <summary>
				/// Name of the attribute holding the text form of the value.
				/// </summary>
				public const string VALUE = "value";
            }
        }
	
	}
}
