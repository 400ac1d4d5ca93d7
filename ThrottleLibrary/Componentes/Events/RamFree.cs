using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ThrottleLibrary.Util;
using System.Collections;

namespace ThrottleLibrary.Componentes.Events
{
    class RamFree2
    {
        /// <summary>
        /// Field order and sizes must match the native structure; dwLength is never set here.
        /// </summary>
        public struct MemoryStatus
        {
            internal UInt32 dwLength;
            public int MemoryLoad;//дающее приближенную оценку интенсивности использования памяти (от 0 до 100).
            public int TotalPhysical;// объем физической памяти (доступной для выделения).
            public int AvailablePhysical;// объем свободной физической памяти (доступной для выделения).
            public int TotalPageFile;// объем файла подкачки.
            public int AvailablePageFile;// объем свободной области файла подкачки.
            public int TotalVirtual;// объем адресного пространства приложения.
            public int AvailableVirtual;// объем свободной области из таблицы преобразования адресов(фактически- объем свободного адресного пространства приложения).
        }
        [DllImport("coredll")]
        internal static extern void GlobalMemoryStatus(out MemoryStatus status);

        //BEGIN comando de limpeza de memoria ram
        public static void ClearRam()
        {
            // Runs on a new thread so filling memory and collecting garbage do not block the
            // caller; the result box is shown from that thread.
            new Thread(delegate()
            {
                var m = new SystemPropertyWrapper.MEMORYSTATUS();
                SystemPropertyWrapper.GlobalMemoryStatus(ref m);
                // Bytes divided by 2^20 to show megabytes with two decimals, so 5,242,880 bytes
                // shows as "5.00".
                String Mem_init = ((m.dwAvailPhys) / Math.Pow(2, 20)).ToString("0.00");/*We just want sum(two decimal)*/
                var r = new RamFree2();
                try
                {
                    r.eatMemory();
                }
                catch (Exception) { };

                // Empties the list even when filling threw partway, so every buffer becomes
                // collectable before GC.Collect runs.
                r.Clear();
                MobileDevice.Hibernate -= new EventHandler(r.MobileDevice_Hibernate);
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(r.CurrentDomain_UnhandledException);
                PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST, 1023u, IntPtr.Zero, IntPtr.Zero);
                GC.Collect();
                SystemPropertyWrapper.GlobalMemoryStatus(ref m);
                String mem_end = ((m.dwAvailPhys) / Math.Pow(2, 20)).ToString("0.00");/*We just want sum(two decimal)*/
                MessageBox.Show("Init:" + Mem_init + "\nEnd:" + mem_end, "Memory cleared");
            }).Start();
            //END
        }

        //Optimize RAM
        IList bytelist = new ArrayList();
        public RamFree2()
        {
            // Each instance subscribes to Hibernate and UnhandledException; ClearRam unsubscribes
            // it once its buffers are cleared.
            MobileDevice.Hibernate += new EventHandler(MobileDevice_Hibernate);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Debug.WriteLine(string.Format("{0} : CurrentDomain_UnhandledException called", DateTimeExt.Now.ToLongTimeString()));
        }

        void MobileDevice_Hibernate(object sender, EventArgs e)
        {
            Debug.WriteLine(string.Format("{0} : MobileDevice_Hibernate called", DateTimeExt.Now.ToLongTimeString()));
            // When the device signals low memory, the buffers are released at once.
            Clear();
        }

        private void Clear()
        {
            if (bytelist != null)
            {
                Debug.WriteLine(string.Format("{0} : Clear called (cleanup unused memory objects)", DateTimeExt.Now.ToLongTimeString()));
                bytelist.Clear();
            }
        }

        private void eatMemory()
        {
            MemoryStatus memoryfirst = GetMemoryStatus();
            // One 1,000,000-byte buffer per available megabyte plus one, so 20,000,000 free bytes
            // gives 21 buffers; an out-of-memory failure here is swallowed by the caller.
            for (int i = 0; i <= (memoryfirst.AvailablePhysical / 1000000); i++)
            {
                bytelist.Add(new MemoryChunk());
            }
            MemoryStatus memorysecond = GetMemoryStatus();
            Application.DoEvents();
            Clear();
        }

        private RamFree2.MemoryStatus GetMemoryStatus()
        {
            RamFree2.MemoryStatus m = new RamFree2.MemoryStatus();
            GlobalMemoryStatus(out m);
            return m;
        }

    }

    class MemoryChunk
    {
        private byte[] bytes = new byte[1000000];
    }
}
