/*
 * Exception for serializer type-load failures; its three constructors forward directly to the
 * matching Exception constructors.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
  public class TypeLoadException: Exception
  {
    public TypeLoadException()
      : base()
    {
    }

    public TypeLoadException(string msg)
      : base(msg)
    {
    }

    public TypeLoadException(string msg, Exception inner)
      : base(msg, inner)
    {
    }
  }
}
