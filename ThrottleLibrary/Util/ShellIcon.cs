using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util {
	public class ShellIcon {
		/// <summary>
		/// Layout must match the native SHFILEINFO; the 260 and 80 character buffers are fixed, and
		/// Marshal.SizeOf supplies the byte size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct SHFILEINFO {
			public IntPtr hIcon;
			public IntPtr  iIcon;
			public uint  dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=80)]
			public string szTypeName;
		};

		public class Win32 {
			public const uint SHGFI_ICON             = 0x000000100;     // get icon
			/// <summary>
			/// This flag is zero, so SHGFI_ICON on its own already asks for the large icon.
			/// </summary>
			public const uint SHGFI_LARGEICON        = 0x000000000;     // get large icon
			public const uint SHGFI_SMALLICON        = 0x000000001;     // get small icon

			[DllImport("coredll.dll")]
			public static extern IntPtr SHGetFileInfo(
				string pszPath,
				uint dwFileAttributes,
				ref SHFILEINFO psfi,
				uint cbSizeFileInfo,
				uint uFlags
				);
		}

		[DllImport("coredll")]
		public extern static bool DestroyIcon(IntPtr hIcon);

		// constructor
		public ShellIcon() {
		}
		
		// pulic methods
		public static Icon GetSmallIcon(string fileName) {
			IntPtr hImgSmall; //the handle to the system image list
			SHFILEINFO shinfo = new SHFILEINFO();

			//Use this to get the small Icon
			hImgSmall=ShellIcon.Win32.SHGetFileInfo(fileName,0,ref shinfo,(uint)Marshal.SizeOf(shinfo),ShellIcon.Win32.SHGFI_ICON | ShellIcon.Win32.SHGFI_SMALLICON);
			// The copy is taken before DestroyIcon so the returned Icon does not use the released
			// shell handle.
			Icon icon=(Icon) Icon.FromHandle(shinfo.hIcon).Clone();
			DestroyIcon(shinfo.hIcon);
			return icon;
		}

		public static Icon GetLargeIcon(string fileName) {
			IntPtr hImgLarge; //the handle to the system image list
			SHFILEINFO shinfo = new SHFILEINFO();

			//Use this to get the large Icon
			hImgLarge=ShellIcon.Win32.SHGetFileInfo(fileName,0,ref shinfo,(uint)Marshal.SizeOf(shinfo),ShellIcon.Win32.SHGFI_ICON | ShellIcon.Win32.SHGFI_LARGEICON);
			Icon icon=(Icon) Icon.FromHandle(shinfo.hIcon).Clone();
			DestroyIcon(shinfo.hIcon);
			return icon;
		}
	}
}
