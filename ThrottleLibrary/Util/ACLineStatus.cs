namespace ThrottleLibrary.Util
{
	/// <summary>
	/// The ACLineStatus enumeration type contains values that specify the AC power status.
	/// </summary>
	public enum ACLineStatus : int
	{
		/// <summary>
		/// AC power is Offline.
		/// </summary>
		Offline				= 0,
		/// <summary>
		/// AC power is Online.
		/// </summary>
		Online				= 1,
		/// <summary>
		/// AC power is in unknown state.
		/// </summary>
		Unknown				= 255
	}
}
