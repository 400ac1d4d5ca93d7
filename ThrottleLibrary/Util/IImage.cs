
/*
 * Declares a COM interface to a native imaging object, bound by its GUID, whose methods return raw
 * status codes rather than throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Drawing;

namespace ThrottleLibrary.Util
{
	[ComVisible(true), ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
	// Internet path "http://msdn.microsoft.com/library/en-us/gdiplus/htm
	// l/8adbb6fa-14a8-430b-846d-8897f11f0181.asp"
	public interface IImage
	{
		/// <summary>
		/// PreserveSig keeps each native result as the uint return value, so callers must check it
		/// themselves instead of catching an exception.
		/// </summary>
		[return : MarshalAs(UnmanagedType.I4)]
		[PreserveSig]
		uint GetPhysicalDimension([Out] out Size size);

		[return : MarshalAs(UnmanagedType.I4)]
		[PreserveSig]
		uint GetImageInfo([Out] out ImageInfo info);

		[return : MarshalAs(UnmanagedType.I4)]
		[PreserveSig]
		uint SetImageFlags(uint flags);


		[return: MarshalAs(UnmanagedType.I4)]
		[PreserveSig]
		uint Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);

		[return : MarshalAs(UnmanagedType.I4)]
		[PreserveSig]
		uint PushIntoSink();

		/// <summary>
		/// The thumbnail comes back as another IImage COM object.
		/// </summary>
		[return : MarshalAs(UnmanagedType.I4)]
		[PreserveSig]
		uint GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage);
	}

}
