using System;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
	/// <summary>
	/// Defines the behaviour of a serializer for a particular class/object.
	/// </summary>
	public interface IAutoXmlSerializerHandler
	{
        /// <summary>
        /// Indicates whether the handler should be used for default serialization, or only as an alternative
        /// </summary>
		bool IsHandledClassDefault { get; }
        /// <summary>
        /// Indicates which classes the handler can handle.  Should only return an exact match - use <see cref="CanHandle(Type)">CanHandle()</see> to test subclasses
        /// for compatibility.
        /// </summary>
		Type[] HandledClasses { get; }
        /// <summary>
        /// Indicates whether the handler can handle a certain type.
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the handler can handle the provided type, false otherwise</returns>
		bool CanHandle(Type type);
        /// <summary>
        /// Serializes a parameter using its class' handler
        /// </summary>
        /// <param name="ownerDocument">The Xml document that owns the node to be created</param>
        /// <param name="nodeName">The name of the node that should be created</param>
        /// <param name="property">The property to be serialized - can be null</param>
        /// <param name="expectedType">The type expected by the parent.  When the property parameter is not null, this is ignored, and uses property.PropertyType instead</param>
        /// <param name="value">The value to be serialized</param>
        /// <param name="options">The options that provide details on how the serializer handlers should behave</param>
        /// <returns>The Xml for the object that was serialized</returns>
		XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options);
		/// <summary>
		/// Serializes a string
		/// </summary>
        /// <param name="value">The object to serialize - must respond to @ToString()@ correctly</param>
		/// <returns>The string represented the serialization of the given parameter</returns>
		string Serialize(object value);
        /// <summary>
        /// Deserializes an object from an <see cref="IXmlSourceProvider">IXmlSourceProvider</see>
        /// </summary>
        /// <param name="expectedType">The type the deserialization results are expected to be</param>
        /// <param name="source">The xml source</param>
        /// <param name="options">The deserialization options that describe how the deserialization process should behave</param>
        /// <returns>An instance of the model that was serialized</returns>
		object Deserialize(Type expectedType, IXmlSourceProvider source, DeserializationOptions options);
		/// <summary>
		/// Deserializes from a string
		/// </summary>
		/// <param name="type">The expected type of the result</param>
		/// <param name="s">The string to deserialize</param>
        /// <param name="options">The deserialization options that describe how the deserialization process should behave</param>
		/// <returns>The deserialized object that came from the string</returns>
		object Deserialize(Type type, string s, DeserializationOptions options);
	}
}
