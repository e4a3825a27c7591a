/*
 * Handles the eleven integral, character and floating-point types listed in HandledClasses. It
 * writes each value's string form as element text and parses it back with the MyExtensions
 * TryParse helper for the exact target type. The element path and the plain-string path go through
 * the same Serialize and Deserialize(Type, string) overloads.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
  public class NumericSerializerHandler : AbstractAutoXmlSerializerHandler
  {
    public override Type[] HandledClasses
    {
      get
      {
        // Decimal and bool are not among these types.
        return new Type[] { typeof(byte), typeof(sbyte), typeof(int), typeof(uint), typeof(short), typeof(ushort), typeof(long), typeof(ulong), typeof(char), typeof(float), typeof(double) };
      }
    }

    public override XmlNode Serialize(XmlDocument ownerDocument, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
    {
      XmlNode result = ownerDocument.CreateElement(nodeName);
      SetMetadata(result, property, expectedType, value, options);

      if (value == null)
      {
        return result;
      }

      result.InnerText = Serialize(value);
      return result;
    }

    public override string Serialize(object value)
    {
      if (value != null)
      {
        // The R format round-trips, so parsing the text gives back the same double bit for bit.
        if (value is double) //Double.ToString() method is somewhat inaccurate
        {
          return ((double)value).ToString("R");
        }
        // For char, ToString yields the character itself; for example, 'A' becomes A.
        return value.ToString();
      }
      return null;
    }

    public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
    {
      Type realType;
      if (!DeserializeCheck(expectedType, xmlSource, options, out realType))
      {
        return null;
      }
      return Deserialize(realType, xmlSource.TextContent, options);
    }

    public override object Deserialize(Type type, string s, DeserializationOptions options)
    {
      if (type == null) { throw new ArgumentNullException("type"); }

      // A type that CanHandle rejects throws only when ThrowIncompatibleTypeExceptions is set;
      // otherwise null is returned.
      if (!CanHandle(type))
      {
        if (options.ThrowIncompatibleTypeExceptions)
        {
          throw new AutoSerializerException(String.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
        }

        return null;
      }

      // Dispatch uses exact type equality, so each branch returns its own boxed type. For example,
      // typeof(short) reaches Short_TryParse and returns a boxed Int16.
      if (type == typeof(byte))
      {
        byte result;
        // Every branch ignores the parse's success flag and returns whatever the helper leaves in
        // the out value, even for empty or malformed text.
        MyExtensions.Byte_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(sbyte))
      {
        sbyte result;
        MyExtensions.Sbyte_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(Int32))
      {
        Int32 result;
        MyExtensions.Int_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(UInt32))
      {
        UInt32 result;
        MyExtensions.Uint_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(Int16))
      {
        Int16 result;
        MyExtensions.Short_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(UInt16))
      {
        UInt16 result;
        MyExtensions.Ushort_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(Int64))
      {
        Int64 result;
        MyExtensions.Long_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(UInt64))
      {
        UInt64 result;
        MyExtensions.Ulong_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(Char))
      {
        char result;
        MyExtensions.Char_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(Single))
      {
        float result;
        MyExtensions.Float_TryParse(s, out result);
        return result;
      }
      else if (type == typeof(Double))
      {
        double result;
        MyExtensions.Double_TryParse(s, out result);
        return result;
      }

      // Reached only for a type that CanHandle accepted but that matches no branch above.
      return null;
    }
  }
}
