using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Sensors
{
	/// <summary>
	/// Members after New take 2 to 5, matching Win32 CREATE_NEW through TRUNCATE_EXISTING.
	/// Inserting a member shifts them.
	/// </summary>
	internal enum ECreationDisposition : uint {
		New = 1,
		CreateAlways,
		OpenExisting,
		OpenAlways,
		TruncateExisting
	}
	internal enum HTCAPIMode : uint  {
		Gesture = 4
	}
	internal enum HTCSensor : uint {
		Something = 0,
		GSensor = 1,
		Light = 2,
		Another = 3,
	}
	internal static class NativeMethods
	{
		[DllImport("coredll")]
		public static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Buffer sizes are in bytes, so an int array needs four times its length. On false, read
		/// Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("coredll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode,
			[In] int[] inBuffer, int nInBufferSize, [Out] int[] outBuffer,
			int nOutBufferSize, ref int pBytesReturned, IntPtr lpOverlapped);

		/// <summary>
		/// Failure returns INVALID_HANDLE_VALUE (-1), not an exception. A valid handle must be
		/// closed with CloseHandle.
		/// </summary>
		[DllImport("coredll")]
		public static extern IntPtr CreateFile(string filename, int desiredAccess,
			int shareMode, IntPtr securityAttributes, ECreationDisposition creationDisposition,
			int flags, IntPtr template);
	}

	/// <summary>
	/// Represents the orientation of the device
	/// </summary>
	public enum ScreenOrientation
	{
		/// <summary>
		/// The device's bottom is towards the bottom of the earth
		/// </summary>
		Landscape,
		/// <summary>
		/// The device is landscape with the top of the device towards the bottom of the earth
		/// </summary>
		ReverseLandscape,
		/// <summary>
		/// The device is standing up on its left hand side
		/// </summary>
		Portrait,
		ReversePortrait,
		/// <summary>
		/// The device is laying on its back with the front facing towards the ground
		/// </summary>
		FaceDown,
		/// <summary>
		/// The device is laying on its back with the front facing towards the sky
		/// </summary>
		FaceUp
	}

	/// <summary>
	/// The sender is the sensor itself, so handlers read Orientation from it.
	/// </summary>
	public delegate void OrientationChangedHandler(IGSensor sender);

	/// <summary>
	/// Defines an interface to be inherited by porotocol specific implementations of a G-Sensor
	/// </summary>
	public interface IGSensor : IDisposable
	{
		/// <summary>
		/// Fires when the device's orientation changes
		/// </summary>
		event OrientationChangedHandler OrientationChanged;
		/// <summary>
		/// Gets the current orientation of the device
		/// </summary>
		ScreenOrientation Orientation
		{
			get;
		}
		/// <summary>
		/// Returns a GVector for the Gravitaion Reading
		/// </summary>
		/// <remarks> No calibration can be performed for a HTC G-Sensor because the device does not appear
		/// to return calibration values. Limited upper and lower limits are always returned. A Magellan or Athena Hardware device should
		/// be used instead.</remarks>
		/// <returns>GVector containing raw x,y, and z gravitation readings</returns>
		GVector GetGVector();
	}

}
