using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
  /// <summary>
  /// You can place this attribute on properties that you want to force the
  /// serialization for that property to be handled by a specific classname/serializier.
  /// Useful for primitives, like setting a short to use the int serializer.
  /// Of course, nullability will be preserved.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class AutoSerializeForceHandlerAttribute: Attribute
  {
    public string HandlerClassname { get; private set; }

    public AutoSerializeForceHandlerAttribute(Type t)
    {
      if (t == null) { throw new ArgumentNullException("t"); }
      // Stores the assembly-qualified name, so both constructors leave HandlerClassname as a
      // string that is resolved the same way later.
      HandlerClassname = t.AssemblyQualifiedName;
    }

    public AutoSerializeForceHandlerAttribute(string classname)
    {
      if (classname == null) { throw new ArgumentNullException("classname"); }
      HandlerClassname = classname;
    }
  }
}
