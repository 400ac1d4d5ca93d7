/*
 * Declares a COM interface for reading a bitmap's size and pixel format and for raw pixel access.
 * LockBits fills a BitmapData whose Scan0 and Stride address the pixels, and UnlockBits takes that
 * struct back. Results are raw HRESULTs.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Util
{

	[Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	[ComVisible(true)]
	public interface IBitmapImage
	{
		[PreserveSig]
		UInt32 GetSize(out Size size);
		[PreserveSig]
		UInt32 GetPixelFormatID(out PixelFormatID pixelFormat);
		[PreserveSig]
		UInt32 LockBits([In] ref Rectangle rect, UInt32 flags, PixelFormatID pixelFormat, out BitmapData lockedBitmapData);
		[PreserveSig]
		UInt32 UnlockBits([In] ref BitmapData lockedBitmapData);
		[PreserveSig]
		UInt32 GetPalette();
		[PreserveSig]
		UInt32 SetPalette();
	}
}
