using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ThrottleLibrary.Util
{
	/// <summary>
	/// Four bytes in this order match the Win32 BLENDFUNCTION layout; reordering the fields breaks
	/// marshalling.
	/// </summary>
	public struct BlendFunction
	{
		public byte BlendOp;
		public byte BlendFlags;
		/// <summary>
		/// 0 draws nothing and 255 keeps the source's own alpha; this factor applies to the whole
		/// source.
		/// </summary>
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
	}
	public enum BlendOperation : byte
	{
		AC_SRC_OVER				= 0x00
	}
	public enum BlendFlags : byte
	{
		Zero					= 0x00
	}

	public enum SourceConstantAlpha : byte
	{
		Transparent				= 0x00, 	// 0
		Opaque					= 0xFF		// 255
	}

	public enum AlphaFormat : byte
	{
		/// <summary>
		/// Set when the source bitmap carries per-pixel alpha, which AlphaBlend expects
		/// premultiplied.
		/// </summary>
		AC_SRC_ALPHA			= 0x01		// 1
	}
	

	public interface ITLGraphics
	{
		#region From original System.Drawing.Graphics
		IntPtr GetHdc();
		void ReleaseHdc();
		Region Clip{get;set;}
		Rectangle ClipBounds{get;}
		RectangleF ClipBoundsF{get;}
		bool ClipContains(Rectangle r);
		bool ClipContains(Region r);
		void Clear(System.Drawing.Color color);
		void Dispose();
		
		/// <summary>
		/// Draw Image
		/// </summary>
		/// <param name="imagen">image file</param>
		/// <param name="X">position x on screen</param>
		/// <param name="Y">postion y on screen</param>
		void DrawImage(ThrottleLibrary.Util.Images.ThrottleImage imagen, int X, int Y);
		void DrawImage(Bitmap bm, Rectangle r, int srcX, int srcY, int Width, int Height, GraphicsUnit graphicsUnit, ImageAttributes ia);
		void DrawImage(ThrottleLibrary.Util.Images.ThrottleImage imagen, int X, int Y, int Width, int Height);
		void DrawImage(ThrottleLibrary.Util.Images.ThrottleImage imagen, System.Drawing.Rectangle rect);

		void DrawLine(System.Drawing.Pen pen, int rx, int ry, int rx1, int ry1);
		void DrawString(string Text, System.Drawing.Font TextFont, System.Drawing.Brush TextColor, System.Drawing.RectangleF rect, System.Drawing.StringFormat sf);
		System.Drawing.SizeF MeasureString(string Text, System.Drawing.Font TextFont);
		#endregion
	}

	public interface ITLGraphicsExt : ITLGraphics
	{
		//Useful only for 2D draws when not using OpenGL
		byte Transparency{get;set;}
		float Rotation{get;set;}
		Point RotationCenter{get;set;}
		Point RotationCenterOrig{get;set;}
	}

	/// Specifies an interpolation that is a close approximation of
	/// the interpolation specified by the EngineSetRenderQuality function.		
	public enum InterpolationHint
	{
		InterpolationHintDefault = 0,
		/// Specifies nearest-neighbor interpolation. This mode is the
		/// same as the low-quality rendering mode.		
		InterpolationHintNearestNeighbor = 1,
		/// Specifies bilinear interpolation. This mode is the same as the
		/// same as the medium-quality rendering mode.		
		InterpolationHintBilinear = 2,
		/// Combination of bilinear interpolation and area averaging.		
		InterpolationHintAveraging = 3,
		/// Specifies bicubic interpolation. This mode is the same as the		
		/// high-quality rendering mode, but it is faster.		
		InterpolationHintBicubic = 4
	}

	// ---------------------------------------------------------------
	//			Pixel Format Constants
	// ---------------------------------------------------------------			
	public enum PixelFormatID
	{
		/// <summary>
		/// Flag bits occupy bits 16 to 21. The low byte is the format index and the second byte is
		/// bits per pixel.
		/// </summary>
		PixelFormatIndexed = 0x00010000,	/// Specifies that the format is indexed. 
		PixelFormatGDI = 0x00020000,		/// Specifies that the format is GDI-compatible.
		PixelFormatAlpha = 0x00040000,		/// Specifies that the format contains alpha values. 
		PixelFormatPAlpha = 0x00080000,		/// Specifies that the format contains premultiplied alpha values.
		PixelFormatExtended = 0x00100000,	/// Specifies that the format is extended
		PixelFormatCanonical = 0x00200000,	/// Specifies that the format is canonical format. Canonical
											/// formats are 32-bits-per-pixel and contain alpha. The
											/// other component fields may vary between canonical formats, but
											/// simple blending operations can be carried out equivalently across
											/// all canonical formats.   

		PixelFormatUndefined = 0,			/// Undefined pixel format
		/// <summary>
		/// Shares 0 with PixelFormatUndefined, so turning 0 back into a name may give either
		/// member.
		/// </summary>
		PixelFormatDontCare = 0,			/// Don't care

		/// <summary>
		/// Example: 32bppARGB = 10 | (32 &lt;&lt; 8) | 0x40000 | 0x20000 | 0x200000 = 0x0026200A.
		/// </summary>
		PixelFormat1bppIndexed = (1 | (1 << 8) | PixelFormatIndexed | PixelFormatGDI),
		PixelFormat4bppIndexed = (2 | (4 << 8) | PixelFormatIndexed | PixelFormatGDI),
		PixelFormat8bppIndexed = (3 | (8 << 8) | PixelFormatIndexed | PixelFormatGDI),
		PixelFormat16bppRGB555 = (5 | (16 << 8) | PixelFormatGDI),
		PixelFormat16bppRGB565 = (6 | (16 << 8) | PixelFormatGDI),
		PixelFormat16bppARGB1555 = (7 | (16 << 8) | PixelFormatAlpha | PixelFormatGDI),
		PixelFormat24bppRGB = (8 | (24 << 8) | PixelFormatGDI),
		PixelFormat32bppRGB = (9 | (32 << 8) | PixelFormatGDI),
		PixelFormat32bppARGB = (10 | (32 << 8) | PixelFormatAlpha | PixelFormatGDI | PixelFormatCanonical),
		PixelFormat32bppPARGB = (11 | (32 << 8) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatGDI),
		PixelFormat48bppRGB = (12 | (48 << 8) | PixelFormatExtended),
		PixelFormat64bppARGB = (13 | (64 << 8) | PixelFormatAlpha | PixelFormatCanonical | PixelFormatExtended),
		PixelFormat64bppPARGB = (14 | (64 << 8) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatExtended),
		/// <summary>
		/// One past the highest format index, 14; not a complete format value.
		/// </summary>
		PixelFormatMax = 15
	}

	/// <summary>
	/// holds the memory or file handle for 
	/// bitmap data to dispose when no longer needed
	/// </summary>
	public enum BufferDisposalFlag
	{
		/// <summary>
		/// Keep the numbers as written; each value names how the buffer is released.
		/// </summary>
		BufferDisposalFlagNone				= 0,
		BufferDisposalFlagGlobalFree		= 1,
		BufferDisposalFlagCoTaskMemFree		= 2,
		BufferDisposalFlagUnmapView			= 3
	}
}
