using System;

namespace Com.SellaTo.Utils
{
	/// <summary>
	/// This kind of Exception is thrown when Types do not match the expectation.
	/// </summary>
	public class TypeAssertionException : Exception
	{
		/// <summary>
		/// Constructors are private, so instances come only from Create, which checks both types.
		/// </summary>
		private TypeAssertionException() { }
		private TypeAssertionException(string msg) : base(msg) {}
		private TypeAssertionException(string msg, Exception inner) : base(msg, inner) { }


		#region static constructor methods
		/// <summary>
		/// A static constructor method for this kind of exception.
		/// </summary>
		/// <param name="expected">The expected type.</param>
		/// <param name="received">The received, or actual Type.</param>
		public static TypeAssertionException Create(Type expected, Type received)
		{
			return Create(expected, received, null);
		}

		/// <summary>
		/// A static constructor method for this kind of exception.
		/// </summary>
		/// <param name="expected">The expected Type.</param>
		/// <param name="received">The received, or actual Type</param>
		/// <param name="inner">An inner exception if this was thrown in response 
		/// to some previous exception.</param>
		public static TypeAssertionException Create(Type expected, Type received, Exception inner)
		{
			// Both types are required; a null throws ArgumentNullException instead of building a
			// message.
			if (expected == null)
			{
				throw new ArgumentNullException("expected");
			}
			if (received == null)
			{
				throw new ArgumentNullException("received");
			}

			if (inner != null)
			{
				// The message uses the short Name, e.g. "Expected String, got Int32", so
				// same-named types from different namespaces read alike.
				return new TypeAssertionException(String.Format("Expected {0}, got {1}",
					expected.Name, received.Name), inner);
			}
			else
			{
				return new TypeAssertionException(String.Format("Expected {0}, got {1}",
					expected.Name, received.Name));
			}
		}
		#endregion

	}
}
