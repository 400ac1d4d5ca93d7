namespace ThrottleLibrary.Util
{
	/// <summary>
	/// The BatteryStatus enumeration type contains values that specify the charge state of current battery.
	/// </summary>
	public enum BatteryStatus : int
	{
		/// <summary>
		/// Battery has more than 66% of full charge.
		/// </summary>
		High					= 1,
		/// <summary>
		/// Battery has less than 33% of full charge.
		/// </summary>
		Low						= 2,
		/// <summary>
		/// Battery has less than 5% of full charge.
		/// </summary>
		Critical				= 4,
		/// <summary>
		/// Battery is charging.
		/// </summary>
		Charging				= 8,
		/// <summary>
		/// Battery is not connected or is connected but not charging.
		/// </summary>
		NoSystemBattery			= 128,
		/// <summary>
		/// Status unknown.
		/// </summary>
		Unknown					= 255
	}
}
