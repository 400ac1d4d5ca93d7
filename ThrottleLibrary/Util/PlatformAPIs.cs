using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Window, device context and shell calls of the system library (coredll), with the structures
    /// they take.
    /// </summary>
    public class PlatformAPIs
    {
        public delegate void VoidDelegate();

        /// <summary>
        /// Index for GetWindowLong that reads the extended window style.
        /// </summary>
        public const int GWL_EXSTYLE = -20;
        public const int WM_WININICHANGE = 0x001A;
        /// <summary>
        /// Used as the target of SendMessage, a message such as WM_WININICHANGE goes to every
        /// top-level window.
        /// </summary>
        public static readonly IntPtr HWND_BROADCAST = (IntPtr)0xFFFF;

        public enum StretchMode : int
        {
            STRETCH_ANDSCANS = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public static RECT FromRectangle(Rectangle r)
            {
                RECT rc = new RECT();
                rc.left = r.Left;
                rc.top = r.Top;
                rc.right = r.Right;
                rc.bottom = r.Bottom;
                return rc;
            }
        }

        /// <summary>
        /// BITMAPINFOHEADER followed by one RGBQUAD colour entry (44 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFO
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
            /// <summary>
            /// Room for a single RGBQUAD, packed in a uint.
            /// </summary>
            public uint bmiColors;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public int fErase;
            public RECT rcPaint;
            public int fRestore;
            public int fIncUpdate;
            /// <summary>
            /// A fixed 32 bytes, so the struct has the size the native PAINTSTRUCT has.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] rgbReserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;

            public BLENDFUNCTION(byte op, byte flags, byte alpha, byte format)
            {
                BlendOp = op;
                BlendFlags = flags;
                SourceConstantAlpha = alpha;
                AlphaFormat = format;
            }
        }

        [DllImport("coredll.dll")]
        public static extern uint GetTickCount();

        [DllImport("coredll.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("coredll.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("coredll.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("coredll.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("coredll.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("coredll.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Two overloads: pointer-sized arguments for handles and pointers, int for plain numbers.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest,
            IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint dwRop);

        [DllImport("coredll.dll")]
        public static extern bool AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int cxSrc, int cySrc, BLENDFUNCTION blendFunction);

        [DllImport("coredll.dll")]
        public static extern int SetStretchBltMode(IntPtr hdc, StretchMode iStretchMode);

        [DllImport("coredll.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Folder of a CSIDL number: 2 Programs, 36 Windows, 38 Program Files.
        /// </summary>
        public static string getPath(int csidl)
        {
            // 260 is MAX_PATH, the room SHGetSpecialFolderPath needs.
            StringBuilder sb = new StringBuilder(260);
            // fCreate false: a folder that does not exist is not created.
            SHGetSpecialFolderPath(IntPtr.Zero, sb, csidl, false);
            return sb.ToString();
        }
    }
}
