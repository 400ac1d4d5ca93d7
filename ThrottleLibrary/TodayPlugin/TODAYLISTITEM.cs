//
// * This file was translated from c to c# automatically, from shellsdk.h
// 
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ThrottleLibrary.TodayPlugin
{
	/// <summary>
	/// SHELLSDK.cs: Contains all the regular stuff, Constants, Enums, Structures...     
	/// </summary>
	public unsafe struct TODAYLISTITEM {
        /// <summary>
        /// A 64-byte fixed block that stands in for a 32-character wide string field in the native
        /// layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
		public struct NameBuffer {
			public char FixedElementField;
		}
        /// <summary>
        /// A 520-byte block, so 260 wide characters for the DLL path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 520)]
		public struct PathBuffer {
			public char FixedElementField;
		}
		public NameBuffer szName;
		public int tlit;
		public uint dwOrder;
		public uint cyp;
		/// <summary>
		/// The native BOOL is four bytes; a bool field here relies on the default marshalling to
		/// keep that size.
		/// </summary>
		public bool fEnabled;
        
		public bool fOptions;
		public uint grfFlags;
		public PathBuffer szDLLPath;
		public IntPtr hinstDLL;
		public IntPtr hwndCustom;
		public bool fSizeOnDraw;
		public char* prgbCachedData;
		public uint cbCachedData;
		public uint dwSelectability;
	}
}
