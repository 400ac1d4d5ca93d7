using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace ThrottleLibrary.Util
{
	/// <summary>
	/// Specifies the attributes of a bitmap image.
	/// The BitmapData structure is used by methods such as Lock and Unlock.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct BitmapData
	{
		/// <summary>
		/// Image width in pixels.
		/// </summary>
		public UInt32				Width;
		/// <summary>
		/// Image height in pixels.
		/// </summary>
		public UInt32				Height;
		/// <summary>
		/// Stride width (or scan width) of the bitmap data, in bytes.
		/// </summary>
		public Int32				Stride;
		/// <summary>
		/// The pixel format of the bitmap data.
		/// </summary>
		public PixelFormatID		PixelFormat;
		/// <summary>
		/// The address of the first pixel data in the bitmap. This can also be thought of as the address of the first scan line in the bitmap. 
		/// If the stride value is positive the bitmap is top-down, if it is negative the bitmap is bottom-up which means the scan0 is actually 
		/// the address of the last row in memory.
		/// </summary>
		public IntPtr				Scan0;
		/// <summary>
		/// Reserved. Clients should not use.
		/// </summary>
		public IntPtr				Reserved;
	}
}
