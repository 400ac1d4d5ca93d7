namespace ThrottleLibrary.Util
{
	/// <summary>
	/// This enumeration type contains values that specify the current device power state.
	/// </summary>
	public enum CEDevicePowerState
	{
		/// <summary>
		/// Unspecified.
		/// </summary>
		PwrDeviceUnspecified = (-1),
		/// <summary>
		/// Full on, all systems running.
		/// </summary>
		D0 = (0),
		/// <summary>
		/// Low power, full state retention.
		/// </summary>
		D1 = (1),
		/// <summary>
		/// Stand-by, partial state retention.
		/// </summary>
		D2 = (2),
		/// <summary>
		/// Sleep, system context lost.
		/// </summary>
		D3 = (3),
		/// <summary>
		/// Off, power lost.
		/// </summary>
		D4 = (4),
		/// <summary>
		/// Maximum defined state.
		/// </summary>
		PwrDeviceMaximum = (5)
	}

}
