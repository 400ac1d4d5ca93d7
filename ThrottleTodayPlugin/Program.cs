using System;
using System.IO;
using System.Reflection;


using ThrottleLibrary.Util;


using TodayPlugin;
namespace ThrottleTodayPlugin
{
    class Program
    {

        static void Main(string[] args)
        {



            string strPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            if (!File.Exists(strPath + "\\ThrottleLibrary.dll")) return;


            Wrapper.load();
        }


        class Wrapper
        {
            public static void load()
            {


      


                string strPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                IntPtr ptrMutex1;

               ptrMutex1= SharedMemory.Win32Native.CreateMutex(IntPtr.Zero, true, "MTX_THROTTLE_TODAYPLUGIN");
               if (SharedMemory.Win32Native.WaitForSingleObject(ptrMutex1, 0) != 0) {return;}
#if DEBUG
                System.Diagnostics.Debug.Listeners.Add(new TextWriterTraceListener(strPath + "\\throttletoday.txt"));
                System.Diagnostics.Debug.WriteLine("Start Time");
               
#endif

                string strSetup = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayPluginSetup").ToString();
                TodayPlugin.TodayPlugin ThrottleToday = new TodayPlugin.TodayPlugin(strSetup);
            }

        }
    }
}
