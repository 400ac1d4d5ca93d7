/*
 * Declares a COM interface, reached through IUnknown, for cloning a region of a bitmap, flipping,
 * resizing, rotating and adjusting tone. PreserveSig makes each method return its raw HRESULT as
 * UInt32 instead of throwing. Method order fixes the vtable slots, so members must not be
 * reordered.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Util
{

	[Guid("327ABDAF-072B-11D3-9D7B-0000F81EF32E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	[ComVisible(true)]
	public interface IBasicBitmapOps
	{
		[PreserveSig]
		UInt32 Clone([In] ref Rectangle rect, out IBitmapImage outbmp, bool bNeedCloneProperty);
		[PreserveSig]
		UInt32 Flip(bool flipX, bool flipY, out IBitmapImage outbmp);
		[PreserveSig]
		UInt32 Resize(UInt32 newWidth, UInt32 newHeight, PixelFormatID pixelFormat, InterpolationHint hints, out IBitmapImage outbmp);
		[PreserveSig]
		UInt32 Rotate(float angle, InterpolationHint hints, out IBitmapImage outbmp);
		[PreserveSig]
		UInt32 AdjustBrightness(float percent);
		[PreserveSig]
		UInt32 AdjustContrast(float shadow, float highlight);
		[PreserveSig]
		UInt32 AdjustGamma(float gamma);
	}
}
