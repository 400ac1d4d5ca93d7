/*
 * Wraps a native rendering buffer from the graphics_throttlelauncher library. The constructor asks
 * the library to fill a RENDERING_BUFFER for a device context and size, DrawPng2Buffer draws PNG
 * data into that buffer, and Dispose hands the same struct back to the library by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util.Images
{
    public class InnerBuffer : IDisposable
    {
        /// <summary>
        /// CreateBuffer fills this struct, and DisposeBuffer later receives this same field by
        /// reference.
        /// </summary>
        public RENDERING_BUFFER buffer;

        [DllImport("graphics_throttlelauncher", CharSet = CharSet.Auto)]
        private extern static bool CreateBuffer(out RENDERING_BUFFER buffer, IntPtr hdcCompat, int Width, int Height, bool truetype);

        [DllImport("graphics_throttlelauncher.dll", CharSet = CharSet.Auto)]
        private extern static bool DisposeBuffer(ref RENDERING_BUFFER buffer);

        //To handle png
        [DllImport("graphics_throttlelauncher.dll", CharSet = CharSet.Auto)]
        public extern static bool DrawPng2Buffer(RENDERING_BUFFER buffer, int X, int Y, int Width, int Height, PngPool.PngPoolElement.PNGINFO info);

        public InnerBuffer(IntPtr hdc, int Width, int Height, bool truetype)
        {
            CreateBuffer(out buffer, hdc, Width, Height, truetype);
        }

        public void Dispose()
        {
            DisposeBuffer(ref buffer);
        }
        /// <summary>
        /// The field order and types form the sequential layout that is marshalled to and from the
        /// native library, so reordering fields changes what the library sees.
        /// </summary>
        public struct RENDERING_BUFFER
        {
            public int Height;
            public int Width;
            public bool truetype;
            public IntPtr bitmap;
            public IntPtr dst;
            public IntPtr hDC;
            public IntPtr Old;
            public PlatformAPIs.BITMAPINFO bmi;
        }
    }
}
