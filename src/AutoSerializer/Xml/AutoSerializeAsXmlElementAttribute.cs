using System;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
    /// <summary>
    /// Specifies that this property should be serialized as an Element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeAsXmlElementAttribute : Attribute
    {
        /// <summary>
        /// Element name to write instead of the default; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        public string ElementName
        {
            get;
            private set;
        }

        public AutoSerializeAsXmlElementAttribute()
        {
        }

        public AutoSerializeAsXmlElementAttribute(string elementName)
        {
            this.ElementName = elementName;
        }
    }
}
