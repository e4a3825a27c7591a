/*
 * Stores an XmlDocument as the text content of one element and rebuilds it from that text. The
 * node overload creates the element and writes its metadata, leaving the element empty for a null
 * value. On reading, the element's text goes through the string overload. That overload rejects
 * types this handler cannot take, returns null for empty text and otherwise parses the text into a
 * new document.
 */
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Xml
{
	/// <summary>
	/// A serializer/deserializer for the XmlDocument. The document is stored as the text content of its element.
	/// </summary>
	public class XmlDocumentSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		#region AbstractAutoXmlSerializerHandler overrides
		public override System.Type[] HandledClasses
		{
			get { return new Type[] { typeof(System.Xml.XmlDocument) }; }
		}

		public override System.Xml.XmlNode Serialize(System.Xml.XmlDocument ownerDocument, string nodeName, System.Reflection.PropertyInfo property, System.Type expectedType, object value, SerializationOptions options)
		{
			System.Xml.XmlNode node = 
				ownerDocument.CreateElement(nodeName);

			SetMetadata(node, property, expectedType, value, options);

			if (value == null)
			{
				return node;
			}

			// Setting InnerText escapes the markup, so the document is kept as character data
			// rather than as child nodes.
			node.InnerText = Serialize(value);

			return node;
		}

		public override string Serialize(object value)
		{
			if (value == null)
			{
				return null;
			}

			return Com.SellaTo.Utils.XmlUtils.ToString((System.Xml.XmlDocument)value);
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
		{
			Type type = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out type))
			{
				return null;
			}


			return Deserialize(type, xmlSource.TextContent, options);
		}


		public override object Deserialize(Type type, string s, DeserializationOptions options)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			if (!CanHandle(type))
			{
				if (options.ThrowIncompatibleTypeExceptions)
				{
					throw new AutoSerializerException(string.Format(
						"This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
				}
				else
				{
					return null;
				}
			}


			

			if (string.IsNullOrEmpty(s))
			{ // this means it's really null
				// A null value is written as an empty element, so empty text reads back as null.
				return null;
			}

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(s);

			return doc;
		}
		#endregion
	}
}
