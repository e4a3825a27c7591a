using System;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives {
    /// <summary>
    /// Handles serializing and deserializing <see cref="Enum"/> classes
    /// </summary>
    public class EnumSerializerHandler : AbstractAutoXmlSerializerHandler {
        /// <summary>
        /// Classes handled by this serializer
        /// </summary>
        public override Type[] HandledClasses {
            // Each enum type's BaseType is System.Enum, so the base-type walk in
            // GetBestSerializerHandler finds this handler for every enum.
            get {
                return new Type[] {
                    typeof(Enum)
                };
            }
        }
        /// <summary>
        /// Serialize the provided <see cref="Enum"/> value into XML
        /// </summary>
        /// <returns>Serialized XML node</returns>
        public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, System.Reflection.PropertyInfo property, Type expectedType, object value, SerializationOptions options) {
            XmlNode node = ownerDocument.CreateElement(nodeName);
            // Metadata is set before the null check, so a null value still yields an element that
            // carries it.
            SetMetadata(node, property, expectedType, value, options);

            if (value == null) {
                return node;
            }

            // ToString gives the member name, names joined by ", " for a Flags combination such as
            // "Read, Write", or the number for an undefined value. Enum.Parse below accepts all
            // three forms.
            node.InnerText = value.ToString();
            return node;
        }
        /// <summary>
        /// Serializes an <see cref="Enum"/> class into its serialized string value
        /// </summary>
        /// <param name="value">The value to serialize</param>
        /// <returns>The serialized value</returns>
        public override string Serialize(object value) {
            if (value == null) {
                return null;
            }
            return value.ToString();
        }
        /// <summary>
        /// Deserialize XML using the specified serialization options
        /// </summary>
        /// <param name="expectedType"><see cref="Type"/> to deserialize into (used only if metadata is not present in <paramref name="xmlSource"/>)</param>
        /// <param name="xmlSource">XML source to deserialize</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>The deserialized XML</returns>
        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options) {
            Type type;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) {
                return null;
            }
            return Deserialize(type, xmlSource.TextContent, options);
        }
        /// <summary>
        /// Deserializes an <see cref="Enum"/> class from a serialized string
        /// </summary>
        /// <param name="type">The type of the class to deserialize</param>
        /// <param name="s">The serialized string</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>The deserialized class</returns>
        public override object Deserialize(Type type, string s, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (!CanHandle(type)) {
                if (options.ThrowIncompatibleTypeExceptions) {
                    throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                }
                return null;
            }
            
            try {
                // Matching ignores case. A null, empty or unknown string is caught and gives null,
                // even when the options ask for exceptions.
                return Enum.Parse(type, s, true);
            } catch {
                // Invalid
                return null;
            }
        }
    }
}
