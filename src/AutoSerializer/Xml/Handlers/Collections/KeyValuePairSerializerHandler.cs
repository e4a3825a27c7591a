/*
 * Converts a DictionaryEntry to an element with Key and Value children, and back again. Each child
 * is written by the handler chosen for that object's runtime type. Deserializing reads those
 * children in any order and then calls the type's (object, object) constructor.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;

using Com.SellaTo.Utils.AutoSerializer.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections
{
	public class KeyValuePairSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		public new class XML : DictionarySerializerHandler.XML
		{
			public const string KEY = "Key";
			public const string VALUE = "Value";
		}

		#region IAutoXmlSerializerHandler Members

		public override Type[] HandledClasses
		{
			get
			{
				return new Type[] { typeof(DictionaryEntry) };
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

			Type valueType = value.GetType();
			Type keyType = null;
			Type objectType = null;
			IAutoXmlSerializerHandler keySerializer = null;
			IAutoXmlSerializerHandler objectSerializer = null;

			// The getters are invoked by reflection on the value's runtime type, so any value with
			// public Key and Value properties can pass through here.
			object keyObject = valueType.InvokeMember("get_Key", BindingFlags.InvokeMethod, null, value, null);
			object objectObject = valueType.InvokeMember("get_Value", BindingFlags.InvokeMethod, null, value, null);

			// A null key or value passes a null type to GetBestSerializerHandler. The child gets a
			// null expectedType, so its handler works from the runtime value alone.
			keyType = keyObject != null ? keyObject.GetType() : null;
			keySerializer = AutoXmlSerializer.GetBestSerializerHandler(keyType);
			result.AppendChild(keySerializer.Serialize(ownerDocument, XML.KEY, null, null, keyObject, options));

			objectType = objectObject != null ? objectObject.GetType() : null;
			objectSerializer = AutoXmlSerializer.GetBestSerializerHandler(objectType);
			result.AppendChild(objectSerializer.Serialize(ownerDocument, XML.VALUE, null, null, objectObject, options));

			return result;
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
		{
			Type type = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out type))
			{
				return null;
			}

			object keyVal = null;
			object objVal = null;

			foreach (IXmlSourceProvider current in xmlSource.GetChildren())
			{
				// Any child other than Key or Value throws AutoSerializerException whatever the
				// options say.
				if (XML.KEY != current.ElementName &&
					XML.VALUE != current.ElementName)
				{
					throw new AutoSerializerException(string.Format("Unexpected element \"{0}\"", current.ElementName));
				}
				bool isKey = (XML.KEY == current.ElementName);

				// Each child picks its own type and handler from its class-name metadata, with no
				// default handler.
				Type elementType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(current);
				IAutoXmlSerializerHandler elementSerializer = AutoXmlSerializer.GetBestSerializerHandler(current, null, elementType);

				if (isKey)
				{
					// If Key appears twice, the later one wins.
					keyVal = elementSerializer.Deserialize(elementType, current, options);
				}
				else
				{
					objVal = elementSerializer.Deserialize(elementType, current, options);
				}
			}
			// A missing Key or Value element leaves null for that constructor argument.
			ConstructorInfo con = type.GetConstructor(new Type[] { typeof(object), typeof(object) });
			return con.Invoke(new object[] { keyVal, objVal });
		}

		#endregion
	}
}
