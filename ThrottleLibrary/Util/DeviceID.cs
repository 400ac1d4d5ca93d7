/*
 * Reads the device identifier through the KernelIoControl call exported by coredll.dll. It retries
 * with a larger buffer whenever the call asks for one. It then formats two byte ranges, whose
 * offsets and sizes come from the reply header, as hexadecimal text joined by a dash. Unsupported
 * calls and any other error are raised as exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
namespace ThrottleLibrary.Util
{
	public class DeviceID
	{
		private static int METHOD_BUFFERED = 0;
		private static int FILE_ANY_ACCESS = 0;
		private static int FILE_DEVICE_HAL = 257;

		/// <summary>
		/// The control code is built from four fields: the device type shifted left by 16, the
		/// access bits by 14, function number 21 by 2, and the transfer method in the low bits.
		/// </summary>
		private static int IOCTL_HAL_GET_DEVICEID =
			(((FILE_DEVICE_HAL) << 16)|((FILE_ANY_ACCESS)<<14)|((21)<<2)|(METHOD_BUFFERED) );

		private const int ERROR_NOT_SUPPORTED = 50;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;

		[DllImport("coredll.dll", SetLastError=true)] 
		private static extern bool KernelIoControl(
			int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, 
			byte[] lpOutBuf, int nOutBufSize,  ref int lpBytesReturned);


		public static string GetDeviceID()
		{
			// The reply's first four bytes carry the buffer size both ways, and bytes 4 to 19 hold
			// the two offset/size pairs read below.
			byte[] outBuff = new byte[100];
			int outsize = 0;
			bool Retrieved = false;
			int PresetIDOffset;
			int PresetIDSize;
			int PlatformIDOffset;
			int PlatformIDSize;

			int OutBufferSize = outBuff.Length;
			// Writes the buffer's own length into its first four bytes before the call.
			BitConverter.GetBytes(OutBufferSize).CopyTo(outBuff,0);

			outsize = 0;
		
			
			// Loops until the call succeeds. Only the insufficient-buffer error leads to another
			// attempt, and every other failure throws.
			while(!Retrieved)
			{
				if(KernelIoControl(IOCTL_HAL_GET_DEVICEID,IntPtr.Zero,0,outBuff,OutBufferSize,ref outsize))
				{
					Retrieved = true;
				}
				else
				{      
					int Error = Marshal.GetLastWin32Error();
					switch (Error) 
					{
						case ERROR_NOT_SUPPORTED:
							throw new NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device",new Win32Exception(Error));
						case ERROR_INSUFFICIENT_BUFFER:
							// On this error the call has left the size it needs in the first four
							// bytes, so the buffer is replaced with one of that size, and the size
							// is written back before the next try.
							OutBufferSize = BitConverter.ToInt32(outBuff,0);
							outBuff = new byte[OutBufferSize];
							BitConverter.GetBytes(OutBufferSize).CopyTo(outBuff,0);
							break;
						default:
							throw new Win32Exception(Error,"Unexpected error");
					}
				}
			}

			// Offsets are counted from the start of outBuff, so each range is read from the same
			// array.
			PresetIDOffset = BitConverter.ToInt32(outBuff,4);
			PresetIDSize =	BitConverter.ToInt32(outBuff,8);
			PlatformIDOffset =	BitConverter.ToInt32(outBuff,12);
			PlatformIDSize =	BitConverter.ToInt32(outBuff,16);

			StringBuilder sb = new StringBuilder();

			// Each byte becomes two uppercase hex digits: bytes 0x0A and 0xFF give "0AFF", and the
			// dash then separates this range from the second one.
			for(int i = PresetIDOffset; i<PresetIDOffset+PresetIDSize; i++) 
			{				
				sb.Append(string.Format("{0:X2}",outBuff[i]));
			}

			sb.Append("-");

			for(int i = PlatformIDOffset; i<PlatformIDOffset+PlatformIDSize; i++) 
			{
				sb.Append(string.Format("{0:X2}",outBuff[i]));
			}
			return sb.ToString();
		}

	}
}
