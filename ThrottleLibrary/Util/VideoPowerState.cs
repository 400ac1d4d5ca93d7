/*
 * Display power states numbered one to four, from on to off.
 */
namespace ThrottleLibrary.Util
{
	public enum VideoPowerState : uint
	{
		VideoPowerOn = 1,
		VideoPowerStandBy = 2,
		VideoPowerSuspend = 3,
		VideoPowerOff = 4
	}
}
