using System;
using System.Xml;
using System.Xml.Serialization;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
  /// <summary>
  /// Attribute for specifying that the property shall serialize to a child element's attribute.
  /// This is primarily for better compatibility with which the built-in .net XmlSerializer.
  /// Do NOT use this with dictionaries.  This will simply fail miserably for them.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class AutoSerializeAsXmlChildElementAttributeAttribute : Attribute
  {
    /// <summary>
    /// The default name of the attribute to be used
    /// See <see cref="AutoSerializeAsXmlChildElementAttributeAttribute.AttributeName" />.
    /// </summary>
    public const string DEFAULT_ATTRIBUTE_NAME = "val";

    /// <summary>
    /// The name of the attribute the parent element should bear the value of this
    /// property. This defaults to "<code>val</code>" if not specified.
    /// </summary>
    public string AttributeName { get; set; }

    /// <summary>
    /// Default constructor, using the default attribute value name.
    /// </summary>
    public AutoSerializeAsXmlChildElementAttributeAttribute()
    {
      // The default is assigned directly without encoding, because "val" is already a valid XML
      // local name.
      AttributeName = DEFAULT_ATTRIBUTE_NAME;
    }

    /// <summary>
    /// Constructor that takes in the attribute with which this property will be associated.
    /// </summary>
    /// <param name="attrName">The name of the attribute this property will be stored as.
    /// This value will be encoded with XmlConvert before being used.</param>
    public AutoSerializeAsXmlChildElementAttributeAttribute(string attrName)
    {
      // Null and empty names are both rejected, and both are reported as ArgumentNullException.
      if (string.IsNullOrEmpty(attrName)) { throw new ArgumentNullException("attrName"); }
      // Characters not allowed in an XML name become _xHHHH_ escapes. For example, "my val"
      // becomes "my_x0020_val".
      AttributeName = XmlConvert.EncodeLocalName(attrName);
    }
  }
}
