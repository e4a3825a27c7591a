using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
  /// <summary>
  /// This class is for encapsulating all the options you can pass to the serializer.
  /// This mainly is for passing options down through the call hierarchy, while also
  /// having an easier time of mantaining a stabler API surface.  Further usage
  /// instructions are all detailed in the properties the class exposes.
  /// </summary>
  public class SerializationOptions
  {
    #region Predefined SerializationOptions objects
    /// <summary>
    /// <para>This is a predefined <seealso cref="SerializationOptions"/> object to be used with the <seealso cref="AutoXmlSerializer"/>.</para>
    /// <para>This configuration is intended for debugging code and provides the best detail when troubleshooting a buggy serializer.</para>
    /// </summary>
    public static SerializationOptions Debug
    {
      // Each preset getter builds a new instance, so a caller can change the returned options
      // without altering the preset for anyone else.
      get { return new SerializationOptions(SerializationMode.Verbose, true); }
    }

    /// <summary>
    /// <para>This is a predefined <seealso cref="SerializationOptions"/> object to be used with the <seealso cref="AutoXmlSerializer"/>.</para>
    /// <para>This configuration with still throw exceptions for very unexpected cases, but will serialize the objects in the most verbose manner possible.</para>
    /// </summary>
    public static SerializationOptions Verbose
    {
      get { return new SerializationOptions(SerializationMode.Verbose); }
    }

    /// <summary>
    /// <para>This is a predefined <seealso cref="SerializationOptions"/> object to be used with the <seealso cref="AutoXmlSerializer"/>.</para>
    /// <para>This configuration with still throw exceptions for very unexpected cases, but will serialize the objects in a minimal manner.</para>
    /// </summary>
    public static SerializationOptions Default
    {
      // Default is Minimal with exceptions on. The parameterless constructor gives Verbose
      // instead, so new SerializationOptions() differs in Mode from Default.
      get { return new SerializationOptions(SerializationMode.Minimal, true); }
    }

    /// <summary>
    /// <para>This is a predefined <seealso cref="SerializationOptions"/> object to be used with the <seealso cref="AutoXmlSerializer"/>.</para>
    /// <para>This configuration will neither throw exceptions, nor will it render type information.  It also ignores null serialization (null values will simply not
    /// be present when serialized in the XML document).</para>
    /// </summary>
    public static SerializationOptions Clean
    {
      get { return new SerializationOptions(SerializationMode.None, false); }
    }
    #endregion

    /// <summary>
    /// <para>Specifies which classes of tags to place in the serialization based on how verbose the serializer should be.</para>
    /// <para>This uses the <see cref="SerializationMode"/>.</para>
    /// </summary>
    [SimpleEqualsAndHashcode]
    public SerializationMode Mode
    {
      get;
      set;
    }

    /// <summary>
    /// <para>This property merely governs whether or not the controller should throw an exception when absolutely necessary.</para>
    /// <para>Certain classes of exceptions are still guaranteed to be thrown, regardless of how this option is set.</para>
    /// </summary>
    [SimpleEqualsAndHashcode]
    public bool ThrowUnexpectedExceptions
    {
      get;
      set;
    }

    public SerializationOptions()
    {
      Mode = SerializationMode.Verbose;
      ThrowUnexpectedExceptions = true;
    }

    public SerializationOptions(SerializationMode mode)
    {
      Mode = mode;
      ThrowUnexpectedExceptions = true;
    }

    public SerializationOptions(SerializationMode mode, bool throwUnexpected)
    {
      Mode = mode;
      ThrowUnexpectedExceptions = throwUnexpected;
    }

    /// <summary>
    /// Copy constructor. A null other throws NullReferenceException at the first read.
    /// </summary>
    public SerializationOptions(SerializationOptions other)
    {
      Mode = other.Mode;
      ThrowUnexpectedExceptions = other.ThrowUnexpectedExceptions;
    }

    /// <summary>
    /// Equality and hashing both go through SimpleEqualsAndHashcode. Keep the two overrides
    /// together so that equal options hash alike.
    /// </summary>
    public override bool Equals(object obj)
    {
      return SimpleEqualsAndHashcode.Equals(this, obj);
    }

    public override int GetHashCode()
    {
      return SimpleEqualsAndHashcode.GetHashCode(this);
    }

    public virtual object Clone()
    {
      // Cloning is routed through CloneByConstructor. The result is typed object, so callers must
      // cast it back.
      return SimpleEqualsAndHashcode.CloneByConstructor(this);
    }
  }
}
