/*
 * Turns Hashtable and SortedList instances into XML and back. On serialize, the collection becomes
 * one element holding a KeyValuePair child per entry, and each child is written by
 * KeyValuePairSerializerHandler. On deserialize, the collection is built through its parameterless
 * constructor. Each child is read back as a DictionaryEntry, its Key and Value are taken by
 * reflection, and the pair is passed to the collection's Add method.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;

using Com.SellaTo.Utils.AutoSerializer.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections
{
	public class DictionarySerializerHandler : AbstractAutoXmlSerializerHandler
	{
		public new class XML : AbstractAutoXmlSerializerHandler.XML
		{
			public const string KEYVALUEPAIR = "KeyValuePair";
		}

		#region IAutoXmlSerializerHandler Members

		public override Type[] HandledClasses
		{
			get
			{
				return new Type[] { typeof(Hashtable), typeof(SortedList) };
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

			IEnumerator values = ((IEnumerable)value).GetEnumerator();
			Type keyValueType = null;
			// The pair handler is fetched once and reused for every entry.
			IAutoXmlSerializerHandler keyValueSerializer = AutoXmlSerializer.GetSerializerHandler(typeof(KeyValuePairSerializerHandler));
			while (values.MoveNext())
			{
				object val = values.Current;
				// The runtime type of the first non-null entry becomes the expected type for that
				// entry and every later one. Enumerating a Hashtable yields DictionaryEntry
				// values, so keyValueType is normally DictionaryEntry. It stays null until a
				// non-null entry is seen.
				if (keyValueType == null && val != null)
				{
					keyValueType = values.Current.GetType();
				}
				result.AppendChild(keyValueSerializer.Serialize(ownerDocument, XML.KEYVALUEPAIR, null, keyValueType, val, options));
			}
			return result;
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
		{
			Type type = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out type))
			{
				return null;
			}

			// create the appropriate instance
			ConstructorInfo con = type.GetConstructor(Type.EmptyTypes);
			object result = con.Invoke(null);
			// GetMethod by name alone needs a single public Add. Both handled types expose
			// Add(object key, object value).
			MethodInfo addInfo = type.GetMethod("Add");

			// determine actual object type - we have to deserialize as 
			// this in order to get the correct Key/Value
			Type defaultKeyValueType = typeof(DictionaryEntry);
			PropertyInfo defaultKeyValueKeyPropety = defaultKeyValueType.GetProperty("Key");
			PropertyInfo defaultKeyValueValuePropety = defaultKeyValueType.GetProperty("Value");

			IAutoXmlSerializerHandler defaultKeyValueSerializer =
				AutoXmlSerializer.GetBestSerializerHandler(typeof(KeyValuePairSerializerHandler));
			foreach (IXmlSourceProvider xkvp in xmlSource.GetChildren())
			{
				// same defaults as above
				IAutoXmlSerializerHandler keyValueSerializer = defaultKeyValueSerializer;
				Type keyValueType = defaultKeyValueType;
				PropertyInfo keyValueKeyProperty = defaultKeyValueKeyPropety;
				PropertyInfo keyValueValueProperty = defaultKeyValueValuePropety;

				Type xkvpType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(xkvp);
				// only override if defaultKVType is explicit KVP
				if (!defaultKeyValueType.IsSealed && xkvpType != null && !(xkvpType.Equals(defaultKeyValueType)))
				{
					keyValueSerializer = AutoXmlSerializer.GetBestSerializerHandler(xkvp, defaultKeyValueSerializer, xkvpType);
					keyValueType = xkvpType;
					keyValueKeyProperty = xkvpType.GetProperty("Key");
					keyValueValueProperty = xkvpType.GetProperty("Value");
				}

				object val = keyValueSerializer.Deserialize(keyValueType, xkvp, options);
				// An entry whose handler returns null, for example after a failed
				// DeserializeCheck, is skipped without error.
				if (val != null)
				{
					object keyVal = keyValueKeyProperty.GetValue(val, null);
					object objectVal = keyValueValueProperty.GetValue(val, null);
					// Add throws ArgumentException on a duplicate key, so a document that repeats
					// a key fails here.
					addInfo.Invoke(result, new object[] { keyVal, objectVal });
				}
			}
			return result;
		}

		#endregion
	}
}
