/*
 * Restarts the device once the user confirms a Yes/No warning. It builds an I/O control code with
 * CTL_CODE and passes it to KernelIoControl in coredll, with no input or output buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Componentes.Events
{
    class PowerControl
    {
        [DllImport("coredll.dll")]
        static extern int KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        private static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
            // Packs the four fields into one code. For the reboot call, (0x101 << 16) | (0x0F <<
            // 2) gives 0x0101003C.
            return (DeviceType << 16) | (Access << 14) | (Func << 2) | Method;
        }

        public static int ResetPocketPC()
        {
            // Button2 makes No the default choice.
            System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show("This will restart your device, do you want to continue?", "Restart", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button2);

            if (res == System.Windows.Forms.DialogResult.Yes)
            {
                int bytesReturned = 0;
                int IOCTL_HAL_REBOOT = CTL_CODE(0x101, 0x0F, 0, 0);
                return KernelIoControl(IOCTL_HAL_REBOOT, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned);
            }
            else
            {
                // Declining returns 0 without calling the kernel.
                return 0;
            }
        }
    }
}
