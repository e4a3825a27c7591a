namespace Com.SellaTo.Utils.AutoSerializer
{
	/// <summary>
	/// Verbose is 0, so it is the value of any unset field of this type.
	/// </summary>
	public enum SerializationMode
	{
		/// <summary>
		/// Mode: verbose
		/// </summary>
		Verbose = 0,
		/// <summary>
		/// Mode: minimal
		/// </summary>
		Minimal,
		/// <summary>
		/// Mode: none
		/// </summary>
		None
	}
}
