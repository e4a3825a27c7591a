using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
  /// <summary>
  /// <para>Use this attribute to tell the serializer that it should ignore any null values for this property.</para>
  /// <para>Why? This might be useful for elements whose type will equal null when uninitialized, yet this is undesirable because
  /// default constructor will already handle it.  You can use this in addition to the <see cref="SerializationMode"/> to take
  /// advantage of both global and class-specific null-ignoral.</para>
  /// <para>Setting <see cref="AutoSerializeIgnoreNullAttribute.NullValue"/> would make this work for strings:
  /// use a <see cref="String.Empty"/> to tell the serializer not to serialize (output) the
  /// XML elem if the string is empty. i.e. don't do this:
  /// <example>[AutoSerializeIgnoreNull(String.Empty)]</example></para>
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class AutoSerializeIgnoreNullAttribute: Attribute
  {
    /// <summary>
    /// Holds whatever the constructor was given, including null. Because the setter is public, it
    /// can also be set as a named argument where the attribute is applied.
    /// </summary>
    public object NullValue
    {
      get;
      set;
    }

    /// <summary>
    /// The default constructor sets the <see cref="AutoSerializeIgnoreNullAttribute.NullValue"/> to be
    /// to null.
    /// </summary>
    public AutoSerializeIgnoreNullAttribute()
    {
      NullValue = null;
    }

    /// <summary>
    /// <para>The main constructor, allowing you to specify what decides what is null and what isn't.</para>
    /// <para>Setting <see cref="AutoSerializeIgnoreNullAttribute.NullValue"/> would make this work for strings:
    /// use a <see cref="String.Empty"/> to tell the serializer not to serialize (output) the
    /// XML elem if the string is empty. i.e. don't do this:
    /// <example>[AutoSerializeIgnoreNull(String.Empty)]</example></para>
    /// </summary>
    /// <param name="nullValue"/>What should be considered null for this.
    public AutoSerializeIgnoreNullAttribute(object nullValue)
    {
      // No check is made here. Passing null gives the same state as the default constructor.
      NullValue = nullValue;
    }
  }
}
