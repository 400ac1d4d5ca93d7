namespace ThrottleLibrary.Util
{
	/// <summary>
	/// The PowerState enumeration type contains values that specify the current power state.
	/// </summary>
	public enum PowerState
	{
		/// <summary>
		/// The device has full power.
		/// </summary>
		On				= 0x00010000,
		/// <summary>
		/// The device is in standby mode.
		/// </summary>
		Off				= 0x00020000,
		/// <summary>
		/// The batteries are low.
		/// </summary>
		Critical		= 0x00040000,
		/// <summary>
		/// The device is starting.
		/// </summary>
		Boot			= 0x00080000,
		/// <summary>
		/// The batteries have less than full power but the device is stll powered.
		/// </summary>
		Idle			= 0x00100000,
		/// <summary>
		/// The repeating time-out type has occurred.
		/// </summary>
		Suspend			= 0x00200000,
		/// <summary>
		/// The device is about to reset the power supply.
		/// </summary>
		Reset			= 0x00800000
	}
}
