using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
	/// <summary>
	/// Flags choosing which kinds of deserialization failure are thrown rather than suppressed.
	/// Equality, hash code and cloning go through the four [SimpleEqualsAndHashcode] properties.
	/// </summary>
	public class DeserializationOptions
	{
		/// <summary>
		/// Builds a new instance on every get, so a caller can change it without affecting anyone
		/// else. Every failure kind is thrown.
		/// </summary>
		public static DeserializationOptions Debug
		{
			get
			{
				return new DeserializationOptions(true, true, true, true);
			}
		}

		public static DeserializationOptions Default
		{
			get
			{
				// Only unexpected exceptions are thrown. Type-load, incompatible-type and
				// missing-handler failures are not.
				return new DeserializationOptions(true, false, false, false);
			}
		}


		/// <summary>
		/// Indicates that unexpected exceptions should be thrown, or hidden silently
		/// </summary>
		[SimpleEqualsAndHashcode]
		public bool ThrowUnexpectedExceptions { get; set; }
		/// <summary>
		/// Indicates that unexpected type load exceptions should be thrown
		/// </summary>
		[SimpleEqualsAndHashcode]
		public bool ThrowTypeLoadExceptions { get; set; }
		/// <summary>
		/// Indicates that incompatible types should be thrown (eg: type does not have default constructor, is not sealed, etc.)
		/// </summary>
		[SimpleEqualsAndHashcode]
		public bool ThrowIncompatibleTypeExceptions { get; set; }
		/// <summary>
		/// Indicates that missing handler exceptions should be thrown
		/// </summary>
		[SimpleEqualsAndHashcode]
		public bool ThrowMissingHandlerExceptions { get; set; }

		/// <summary>
		/// All four flags end up false, so no failure kind is thrown.
		/// </summary>
		public DeserializationOptions()
		{
			this.ThrowUnexpectedExceptions = false;
			this.ThrowTypeLoadExceptions = false;
			this.ThrowMissingHandlerExceptions = false;
		}

		public DeserializationOptions(bool throwUnexpected, bool throwTypeLoad, bool throwIncompatibleType, bool throwMissingHandler)
		{
			this.ThrowUnexpectedExceptions = throwUnexpected;
			this.ThrowTypeLoadExceptions = throwTypeLoad;
			this.ThrowIncompatibleTypeExceptions = throwIncompatibleType;
			this.ThrowMissingHandlerExceptions = throwMissingHandler;
		}

		/// <summary>
		/// Copy constructor; other must not be null.
		/// </summary>
		public DeserializationOptions(DeserializationOptions other)
		{
			this.ThrowUnexpectedExceptions = other.ThrowUnexpectedExceptions;
			this.ThrowTypeLoadExceptions = other.ThrowTypeLoadExceptions;
			this.ThrowIncompatibleTypeExceptions = other.ThrowIncompatibleTypeExceptions;
			this.ThrowMissingHandlerExceptions = other.ThrowMissingHandlerExceptions;
		}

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
			return SimpleEqualsAndHashcode.CloneByConstructor(this);
		}
	}
}
