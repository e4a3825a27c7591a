/*
 * Exception type for serializer errors, with empty, message, and message-plus-inner constructors
 * that forward to Exception.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
  public class AutoSerializerException: Exception
  {
    public AutoSerializerException()
    {
    }

    public AutoSerializerException(string msg)
      : base(msg)
    {
    }

    public AutoSerializerException(string msg, Exception inner)
      : base(msg, inner)
    {
    }
  }
}
