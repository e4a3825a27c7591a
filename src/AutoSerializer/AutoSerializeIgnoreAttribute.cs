using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    /// <summary>
    /// Flags that this property should not be automatically serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeIgnoreAttribute : Attribute
    {
    }
}
