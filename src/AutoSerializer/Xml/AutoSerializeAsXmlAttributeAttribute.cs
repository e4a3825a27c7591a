using System;
using System.Xml.Serialization;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
  /// <summary>
  /// While this attribute exists, it is not actually used by the serializer right now.
  /// Why not?  Because for whatever god forsaken reason, the way to tell the built-in serializer
  /// to serialize a property as an attribute is to pass in a new type of this class telling it the element
  /// to serialize to.  There is no option given to indicate that you want the attribute to be in the same
  /// element as the serialized value of the class.  Because of this, it's not possible to accurately capture
  /// that type of meta-data in the serialized XML, and likewise, there is no way to serialize or deserialize
  /// into the same element as the container element.  I really don't know why membe reflection wasn't used to
  /// do serialization v.s. having to pass in a bunch of classes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class AutoSerializeAsXmlAttributeAttribute: Attribute
  {
    /// <summary>
    /// The name of the attribute the resulting XML element should have to store the value
    /// of this property.
    /// </summary>
    public string AttributeName { get; set; }

    /// <summary>
    /// The default constructor, using the name of the property as the XML attribute's name.
    /// </summary>
    public AutoSerializeAsXmlAttributeAttribute()
    {
    }

    /// <summary>
    /// The constructor that allows you to specify the name of the attribute the value of
    /// this property should be stored in.
    /// </summary>
    /// <param name="attrName">
    /// <see cref="AutoSerializeAsXmlAttributeAttribute.AttributeName">The attribute the parent element should bear the value of this
    /// property. This defaults to the element name if not specified.</see>
    /// </param>
    public AutoSerializeAsXmlAttributeAttribute(string attrName)
    {
      // The name is stored as given: it is neither encoded with XmlConvert nor checked for null or
      // empty. A null name leaves AttributeName null, the same state as the parameterless
      // constructor.
      AttributeName = attrName;
    }
  }
}
