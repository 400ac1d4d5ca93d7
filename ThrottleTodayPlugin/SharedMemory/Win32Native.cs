using System;
using System.Runtime.InteropServices;

namespace SharedMemory
{
	/// <summary>
	/// The system calls the Today plugin shares with its host: the single-instance mutex and the
	/// named mappings through which the host hands over its item window.
	/// </summary>
	public static class Win32Native
	{
		public enum ProtectionLevel : int
		{
			ReadWrite = 0x04
		}

		public enum FileMap : uint
		{
			AllAccess = 0xF001F
		}

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

		/// <summary>
		/// 0 when the object was taken, 0x102 after the timeout; -1 waits for ever.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, ProtectionLevel flProtect, int dwMaximumSizeHigh, int dwMaximumSizeLow, string lpName);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, FileMap dwDesiredAccess, int dwFileOffsetHigh, int dwFileOffsetLow, int dwNumberOfBytesToMap);

		public static unsafe void CopyMemory(byte* destination, byte* source, int length)
		{
			Buffer.MemoryCopy(source, destination, length, length);
		}
	}
}
