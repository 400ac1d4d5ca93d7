using System;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util
{
	/// <summary>
	/// What IImage.GetImageInfo fills in; the layout is the imaging library's, field for field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ImageInfo
	{
		public Guid RawDataFormat;
		public PixelFormatID PixelFormat;
		public uint Width;
		public uint Height;
		public uint TileWidth;
		public uint TileHeight;
		public double Xdpi;
		public double Ydpi;
		public uint Flags;
	}
}
