/*
 * Handles Nullable<T>. Serialization delegates to the handler for T but keeps the class name
 * recorded on the nullable wrapper. Deserialization reads a T with that handler and wraps it
 * through the Nullable<T>(T) constructor.
 */
using System;
using System.Reflection;
using System.Xml;

using Com.SellaTo.Utils.AutoSerializer.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
	class NullableSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		#region IAutoXmlSerializerHandler Members

		public override Type[] HandledClasses
		{
			get
			{
				return new Type[] { typeof(Nullable<>) };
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

			// Boxing a Nullable<T> yields either null or a boxed T, so a non-null value here has
			// type T. For example, an int? holding 5 gives Int32.
			Type underlying = value.GetType();
			IAutoXmlSerializerHandler underlyingSerializer =
				AutoXmlSerializer.GetBestSerializerHandler(underlying);
			if (underlyingSerializer == null)
			{
				// With no handler for T, the empty wrapper element is returned.
				return result;
			}

			// The inner node reuses the wrapper's name. Its class-name attribute is overwritten
			// with the wrapper's, and it replaces the wrapper in the output.
			XmlNode underlyingNode = underlyingSerializer.Serialize(ownerDocument, result.Name, property, underlying, value, options);
			SetAttr(underlyingNode, XML.ATTR.CLASSNAME, GetAttrValue(result, XML.ATTR.CLASSNAME));
			return underlyingNode;
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
		{
			Type nullableType = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out nullableType))
			{
				return null;
			}

			// For example, Nullable<int> gives int, which is read and then wrapped.
			Type underlying = Nullable.GetUnderlyingType(nullableType);
			IAutoXmlSerializerHandler underlyingSerializer =
				AutoXmlSerializer.GetBestSerializerHandler(underlying);
			object deserialized = underlyingSerializer.Deserialize(underlying, xmlSource, options);
			ConstructorInfo con = nullableType.GetConstructor(new Type[] { underlying });
			return con.Invoke(new object[] { deserialized });
		}

		#endregion
	}
}
