using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
	/// <summary>
	/// Provides common functionality for implementors of <see cref="IAutoXmlSerializerHandler" />.
	/// </summary>
	public abstract class AbstractAutoXmlSerializerHandler : IAutoXmlSerializerHandler
	{
		public class XML : AutoXmlSerializer.XML
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="XML"/> class.
			/// </summary>
			public XML() { }
		}

		/// <summary>
		/// Gets a value representing whether the class should be 
		/// included in the return value of <see cref="AbstractAutoXmlSerializerHandler.HandledClasses"/>.
		/// </summary>
		/// <value><c>true</c> to automatically include the class in <see cref="AbstractAutoXmlSerializerHandler.HandledClasses"/></value>
		public virtual bool IsHandledClassDefault
		{
			get { return true; }
		}

		public virtual bool CanHandle(Type t)
		{
			List<Type> ts = new List<Type>();
			// The candidate list is rebuilt for each level of the hierarchy, so only the current
			// type, its underlying type and its generic definition are compared.
			while (t != null)
			{
				ts.Clear();
				ts.Add(t);
				// The name test matches any Nullable<T>; for Nullable<int> the candidates are
				// Nullable<int>, int and Nullable<>, so registering either int or the open
				// Nullable<> covers it.
				if (typeof(Nullable<>).Name == t.Name)
				{
					ts.Add(Nullable.GetUnderlyingType(t));
				}
				if (t.IsGenericType)
				{
					ts.Add(t.GetGenericTypeDefinition());
				}
				foreach (Type c in HandledClasses)
				{
					if (ts.Contains(c))
					{
						return true;
					}
				}
				// Walking base types means a registered base class also claims its subclasses, and
				// registering object would claim every type. An empty HandledClasses or a null t
				// returns false.
				t = t.BaseType;
			}
			return false;
		}

		/// <summary>
		/// Gets the classes that can be handled by this class.
		/// </summary>
		/// <value>The <see cref="Type"/>s that can be handled.</value>
		public abstract Type[] HandledClasses
		{
			get;
		}

		/// <summary>
		/// Generates an XML node with serialization metadata.
		/// </summary>
		/// <param name="ownerDocument">The owner document.</param>
		/// <param name="nodeName">The name the node.</param>
		/// <param name="property">The <see cref="PropertyInfo"/> the represents the container of the object represented by <paramref name="value"/>. May be <c>null</c>.</param>
		/// <param name="expectedType">The expected <see cref="Type"/> of the property <paramref name="value"/>. May be <c>null</c>.</param>
		/// <param name="value">The value to serialize.</param>
		/// <param name="options">The serialization options.</param>
		/// <returns>An <see cref="XmlNode"/> object representing the metadata.</returns>
		public abstract XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options);

		/// <summary>
		/// Generates a string with serialization metadata.
		/// </summary>
		/// <param name="value">The value to serialize.</param>
		/// <returns>A <c>String</c> object representing the metadata.</returns>
		public virtual string Serialize(object value)
		{
			// Handlers that support a plain string form override this; by default only the XML
			// node form is supported.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Checks the specified parameters for potential issues. 
		/// </summary>
		/// <param name="expectedType">The expected type.</param>
		/// <param name="xmlSource">The <see cref="XmlNode" /> containing the serialization metadata of the object to create an instance of.</param>
		/// <param name="options">The deserialization options.</param>
		/// <param name="deserializeType">When this method returns, contains the type to deserialize.</param>
		/// <returns><c>true</c> to continue deserialization, <c>false</c> otherwise.</returns>
		protected virtual bool DeserializeCheck(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options, out Type deserializeType)
		{
			if (expectedType == null)
			{
				throw new ArgumentNullException("expectedType");
			}
			if (xmlSource == null)
			{
				throw new ArgumentNullException("xmlSource");
			}
			// A class name in the XML overrides the expected type; without one the expected type
			// is used as is.
			deserializeType = expectedType;
			Type overriddenType = GetTypeFromClassname(xmlSource);
			if (overriddenType != null)
			{
				deserializeType = overriddenType;
			}
			// Assignability is checked only for an overridden type, since the expected type is
			// trivially assignable to itself.
			if (overriddenType != null && !expectedType.IsAssignableFrom(overriddenType))
			{
				if (options.ThrowIncompatibleTypeExceptions)
				{
					throw new AutoSerializerException(string.Format("Cannot cast type \"{0}\" as \"{1}\"", overriddenType.AssemblyQualifiedName, expectedType.AssemblyQualifiedName));
				}
				return false;
			}
			// CanHandle runs on the resolved type, so an overriding subclass must itself be
			// handled by this handler.
			if (!this.CanHandle(deserializeType))
			{
				if (options.ThrowIncompatibleTypeExceptions)
				{
					throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", deserializeType.AssemblyQualifiedName));
				}
				return false;
			}
			// Abstract types, interfaces and open generics cannot be instantiated; this covers an
			// expected type that the XML did not override.
			if ((!deserializeType.IsClass && !deserializeType.IsValueType) || deserializeType.IsAbstract || deserializeType.IsInterface || deserializeType.IsGenericTypeDefinition)
			{
				if (options.ThrowTypeLoadExceptions)
				{
					throw new AutoSerializerException(string.Format("Cannot create instance of type \"{0}\"", deserializeType.AssemblyQualifiedName));
				}
				return false;
			}
			// The null marker is checked last, so type errors still throw for a null value when
			// the options ask for it. A false return here means no instance should be built.
			if (xmlSource.IsNull != null && xmlSource.IsNull.Value)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Deserializes the specified value.
		/// </summary>
		/// <param name="type">The type to deserialize into. May be <c>null</c>.</param>
		/// <param name="xmlSource">An object containing the XML and metadata to deserialize.</param>
		/// <param name="options">The deserialization options.</param>
		/// <returns>A deserialized object.</returns>
		public abstract object Deserialize(Type type, IXmlSourceProvider xmlSource, DeserializationOptions options);

		/// <summary>
		/// Deserializes the specified value.
		/// </summary>
		/// <param name="type">The type to deserialize into. May be <c>null</c>.</param>
		/// <param name="s">The serialized value to deserialize.</param>
		/// <param name="options">The deserialization options.</param>
		/// <returns>A deserialized object.</returns>
		public virtual object Deserialize(Type type, string s, DeserializationOptions options)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether a property should be ignored.
		/// </summary>
		/// <param name="property">The <see cref="PropertyInfo"/> of the property to check.</param>
		/// <param name="value">The value of the specified property.</param>
		/// <returns>Whether the item should be ignored.</returns>
		protected virtual bool Ignore(PropertyInfo property, object value)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}
			// Indexers are always skipped, even when force-included, because they cannot be read
			// without index arguments.
			if (property.GetIndexParameters().Length > 0)
			{
				return true;
			}
			// Force-include wins over the ignore-null, XmlIgnore and AutoSerializeIgnore
			// attributes and over the read/write requirement.
			if (property.GetCustomAttributes(typeof(AutoSerializeForceIncludeAttribute), true).Length > 0)
			{
				return false;
			}
			if (property.GetCustomAttributes(typeof(AutoSerializeIgnoreNullAttribute), true).Length > 0)
			{
				AutoSerializeIgnoreNullAttribute attrib = (AutoSerializeIgnoreNullAttribute)property.GetCustomAttributes(typeof(AutoSerializeIgnoreNullAttribute), true)[0];
				// NullValue acts as a sentinel. With NullValue 0 and a value of 0 the property is
				// skipped; with no NullValue only a real null is skipped.
				if (attrib.NullValue == null && value == null)
				{
					return true;
				}
				if (attrib.NullValue != null && attrib.NullValue.Equals(value))
				{
					return true;
				}
			}
			if (property.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length > 0 || property.GetCustomAttributes(typeof(AutoSerializeIgnoreAttribute), true).Length > 0)
			{
				return true;
			}
			// Properties that are read-only or write-only are skipped, so a serialized value can
			// always be both read back and assigned.
			if (!property.CanRead || !property.CanWrite)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets the serialization metadata of an XML node.
		/// </summary>
		/// <param name="node">The <see cref="XmlNode"/> on which to set the metadata.</param>
		/// <param name="property">The <see cref="PropertyInfo"/> associated with the value.</param>
		/// <param name="expectedType">The expected <see cref="Type"/> of the property value.</param>
		/// <param name="value">The value from which to derive the serialization metadata.</param>
		/// <param name="options">The serialization options.</param>
		protected internal void SetMetadata(XmlNode node, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			if (value == null)
			{
				// A null value carries only the null marker, with no class name or handler.
				SetAttr(node, XML.ATTR.IS_NULL, bool.TrueString);
				return;
			}
			Type valueType = value.GetType();
			// A boxed Nullable<T> reports T from GetType, so the expected type is unwrapped.
			// Without this, every nullable value would get a class name because the two types
			// would never be equal.
			if (expectedType != null && expectedType.Name == "Nullable`1")
			{
				expectedType = expectedType.GetGenericArguments()[0];
			}
			// Set the classname if the appropriate serialization Mode requires it.
			if (options.Mode != SerializationMode.None)
			{
				// Outside Verbose mode, the class name is written only when the declared type
				// cannot identify the runtime type on its own.
				if (options.Mode == SerializationMode.Verbose || expectedType == null || expectedType.IsInterface || expectedType.IsAbstract || !expectedType.Equals(valueType))
				{
					SetMetadataClassName(node, valueType);
				}
			}
			// Set the serializer full name if the appropriate serialization Mode requires it.
			if (options.Mode == SerializationMode.Verbose)
			{
				SetMetadataHandler(node);
			}
		}

		/// <summary>
		/// Sets the class name value on a node's serialization metadata.
		/// </summary>
		/// <param name="node">The <see cref="XmlNode"/> on which to set the metadata.</param>
		/// <param name="valueType">The <see cref="Type"/> from which to derive the serialization metadata.</param>
		protected internal void SetMetadataClassName(XmlNode node, Type valueType)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (valueType == null)
			{
				throw new ArgumentNullException("valueType");
			}
			string assemblyName = valueType.Assembly.GetName().Name;
			// Types from these two assemblies are written with the namespace-qualified name only;
			// all others carry the assembly-qualified name.
			if (assemblyName == "mscorlib" || assemblyName == "System.Drawing")
			{
				SetAttr(node, XML.ATTR.CLASSNAME, valueType.FullName);
				return;
			}
			SetAttr(node, XML.ATTR.CLASSNAME, valueType.AssemblyQualifiedName);
		}

		/// <summary>
		/// Sets the assembly-qualified name of the handler on the node's serialization metadata.
		/// </summary>
		/// <param name="node">The <see cref="XmlNode"/> on which to set the metadata.</param>
		protected internal void SetMetadataHandler(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			SetAttr(node, XML.ATTR.HANDLER, this.GetType().AssemblyQualifiedName);
		}

		#region Helpers

		/// <summary>
		/// Appends a new child node to a node.
		/// </summary>
		/// <param name="parent">The parent node.</param>
		/// <param name="childName">The name of the child node to append.</param>
		/// <returns>An empty <see cref="XmlNode"/> object.</returns>
		protected static XmlNode AppendNewChild(XmlNode parent, string childName)
		{
			// The parent may be the document itself, whose OwnerDocument is null.
			XmlDocument ownerDoc = (parent is XmlDocument ? (XmlDocument)parent : parent.OwnerDocument);
			XmlNode newChild = ownerDoc.CreateElement(childName);
			parent.AppendChild(newChild);
			return newChild;
		}

		/// <summary>
		/// Appends a new child node with an inner value to a node.
		/// </summary>
		/// <param name="parent">The parent node.</param>
		/// <param name="childName">The name of the child node to append.</param>
		/// <param name="innerText">The inner value of the child node.</param>
		/// <returns>A new <see cref="XmlNode"/> object.</returns>
		protected static XmlNode AppendNewChild(XmlNode parent, string childName, string innerText)
		{
			XmlNode newChild = AppendNewChild(parent, childName);
			newChild.InnerText = innerText;
			return newChild;
		}

		/// <summary>
		/// Creates or updates an attribute on a node.
		/// </summary>
		/// <param name="node">The <see cref="XmlNode"/> for which to create or update an attribute.</param>
		/// <param name="attrName">The name of the attribute to create or update.</param>
		/// <param name="attrVal">The new value of the attribute.</param>
		protected static void SetAttr(XmlNode node, string attrName, string attrVal)
		{
			// An existing attribute is reused, so repeated calls overwrite the value instead of
			// adding a duplicate.
			XmlAttribute newAttr = node.Attributes[attrName];
			if (newAttr == null)
			{
				newAttr = node.OwnerDocument.CreateAttribute(attrName);
				node.Attributes.Append(newAttr);
			}
			newAttr.Value = attrVal;
		}

		/// <summary>
		/// Retrieves the value of an attribute on a node.
		/// </summary>
		/// <param name="node">The <see cref="XmlNode"/> containing the attribute.</param>
		/// <param name="attrname">The name of the attribute to retrieve.</param>
		/// <returns>The value of the specified attribute on the specified node.</returns>
		protected static string GetAttrValue(XmlNode node, string attrname)
		{
			// A missing node, collection or attribute yields null rather than an empty string.
			if (node == null || node.Attributes == null || node.Attributes[attrname] == null)
			{
				return null;
			}
			return node.Attributes[attrname].Value;
		}

		/// <summary>
		/// Retrieves a <see cref="System.Type"/> from the ClassName field of the specified <see cref="IXmlSourceProvider"/> object.
		/// </summary>
		/// <param name="xmlSource">The <see cref="IXmlSourceProvider"/> object from which to retrieve the type name.</param>
		/// <returns>A <see cref="System.Type"/> object.</returns>
		protected static Type GetTypeFromClassname(IXmlSourceProvider xmlSource)
		{
			if (xmlSource == null)
			{
				throw new ArgumentNullException("xmlSource");
			}
			// A null or empty class name yields null, which makes callers keep the expected type.
			if (string.IsNullOrEmpty(xmlSource.ClassName))
			{
				return null;
			}
			return AutoXmlSerializer.GetTypeFromClassnameAuto(xmlSource.ClassName);
		}

		#endregion Helpers
	}
}
