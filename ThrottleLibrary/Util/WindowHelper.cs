/*
 * Wraps coredll window and process APIs to list top-level application windows and tie each to its
 * process. Window walks start from the first window in the Z-order and step with GW_HWNDNEXT. Each
 * kept handle goes to GetAppInfo, which fills a Window with the module path, the Process and that
 * process's main window handle. EnumerateTopWindows filters and de-duplicates these for
 * running-app lists, GetRunningAppsInfo turns them into file entries, and KillProcess ends
 * processes whose module path matches.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Diagnostics;

using System.Runtime.InteropServices;
using System.IO;

namespace ThrottleLibrary.Util
{
    public class WindowHelper
    {

        
        // Constants 
        private const uint GW_HWNDFIRST = 0;
        /// <summary>
        /// Command values for GetWindow: first/last in the Z-order, next/previous sibling, owner,
        /// and first child.
        /// </summary>
        private const uint GW_HWNDLAST = 1;
        private const uint GW_HWNDNEXT = 2;
        private const uint GW_HWNDPREV = 3;
        private const uint GW_OWNER = 4;
        private const uint GW_CHILD = 5;

        /// <summary>
        /// Class-data indices to pass to GetClassLongPtr for a window class's icons.
        /// </summary>
        public const int GCL_HICONSM = -34;
        public const int GCL_HICON = -14;

        public const int ICON_SMALL = 0;
        public const int ICON_BIG = 1;
        public const int ICON_SMALL2 = 2;
        /// <summary>
        /// Access mask used by GetAppInfo when opening the process to read its module name.
        /// </summary>
        private const uint PROCESS_ALL_ACCESS = 2035711;
 
        private const uint PROCESS_VM_READ = 0x0010;
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        /// <summary>
        /// EnumerateTopWindows drops any window whose extended style shares a bit with this mask.
        /// </summary>
        public const uint WS_EX_NOACTIVATE_AND_TOOLWINDOW = 0x08000080;


        [DllImport("coredll.dll")]
        public static extern bool SipShowIM(int dwFlag);


        [DllImport("coredll.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);
 
        [DllImport("coredll.dll", EntryPoint = "GetWindowText", SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, [Out] StringBuilder lpString, int nMaxCount);
 
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetWindowTextLength(IntPtr hWnd);
 
        [DllImport("coredll.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("coredll.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int cmd);

        [DllImport("coredll.dll")]
        private static extern IntPtr GetActiveWindow();
 

        [DllImport("coredll.dll", SetLastError = true)]
       static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
 


        [DllImport("coredll.dll", EntryPoint = "GetClassLong")]
        public static extern uint GetClassLongPtr32(IntPtr hWnd, int nIndex);


        [DllImport("coredll.dll", EntryPoint = "GetClassLongPtr")]
        public static extern IntPtr GetClassLongPtr64(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Chooses the import by pointer size: 8-byte pointers use the Ptr entry point, otherwise
        /// the 32-bit result is wrapped in an IntPtr.
        /// </summary>
        public static IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size > 4)
                return GetClassLongPtr64(hWnd, nIndex);
            else
                return new IntPtr(GetClassLongPtr32(hWnd, nIndex));
        }
 
        [DllImport("coredll.dll")]
        static extern IntPtr OpenProcess(uint flags, bool fInherit, uint PID);

        [DllImport("coredll.dll")]
        static extern bool CloseHandle(IntPtr hObject);
 
        [DllImport("CoreDll.dll", SetLastError = true)]
        static extern int GetModuleFileName(IntPtr hModule, StringBuilder ModuleName, int cch);
 


        /// <summary>
        /// Finds the window's process id, opens the process to read its module file name, up to 200
        /// characters, into w.Path, and closes the handle. It then sets w.Handle to the process's
        /// main window handle rather than the handle passed in. Process.GetProcessById throws if
        /// the process has exited; callers either catch that or let it propagate.
        /// </summary>
        public static System.Diagnostics.Process GetAppInfo(IntPtr hwnd,Window w)
        {
            uint pid;
           GetWindowThreadProcessId(hwnd,out pid);

            IntPtr hProcess = OpenProcess(PROCESS_ALL_ACCESS,false, pid);

            StringBuilder sb = new StringBuilder(200);
            GetModuleFileName(hProcess, sb, 200);
            CloseHandle(hProcess);

            w.Path = sb.ToString();
            w.Process = Process.GetProcessById((int)pid);
            w.Handle = w.Process.MainWindowHandle;

            return Process.GetProcessById((int)pid);
        }

        /// <summary>
        /// One FileInfo per listed window's executable path, in enumeration order.
        /// </summary>
        public static FileSystemInfo[] GetRunningAppsInfo(Hashtable skip,IntPtr hwnd)
        {
            
                Window[] tw= EnumerateTopWindows(skip,hwnd);
                ArrayList ar = new ArrayList();
                for (int i = 0; i < tw.Length; i++)
                {
                    ar.Add(new FileInfo(tw[i].Path));
                }
                return (FileSystemInfo[])ar.ToArray(typeof(FileSystemInfo));
            
        }
        public static Window[] GetRunningAppsWindows(Hashtable skip, IntPtr hwnd)
        {

            return EnumerateTopWindows(skip,hwnd);
        }
        /// <summary>
        /// The hwnd argument is overwritten, so the walk always begins from the first window in the
        /// Z-order. A window is kept when it has no parent, is visible, has none of the masked
        /// style bits, has a non-empty caption other than "Desktop", and neither its path nor its
        /// trimmed caption is a key in skip.
        /// </summary>
        public static Window[] EnumerateTopWindows(Hashtable skip, IntPtr hwnd)
        {
            ArrayList list = new ArrayList();
            Hashtable ht = new Hashtable();
            Window ww = null;
            StringBuilder lpString=null;
         
            hwnd = PlatformAPIs.GetForegroundWindow();
            hwnd = GetWindow(hwnd, GW_HWNDFIRST);
            int p = 0;
            while (hwnd != IntPtr.Zero)
            {
                IntPtr parent = GetParent(hwnd);
 
		        if (parent == IntPtr.Zero &&  PlatformAPIs.IsWindowVisible(hwnd) && (((uint)PlatformAPIs.GetWindowLong(hwnd, PlatformAPIs.GWL_EXSTYLE)) & WS_EX_NOACTIVATE_AND_TOOLWINDOW) == 0)
                {
                              int textLength = GetWindowTextLength(hwnd);
             

                    if (textLength > 0)
                    {
                        p++;
                        
                        
                        ww= new Window();
                         
                        ww.Handle = hwnd;
                        lpString = new StringBuilder(textLength + 1);
                        WindowHelper.GetWindowText(hwnd, lpString, lpString.Capacity);
                        
                        ww.Caption = lpString.ToString();
                        

                       try{ 
                           GetAppInfo(hwnd,ww);
                      
                        if ( ww.Caption != "Desktop")
                        {
                            // GetAppInfo has already replaced Handle with the process main window
                            // handle, so several windows of one process collapse into a single
                            // entry here.
                            if (!ht.ContainsKey(ww.Handle))
                            {
                                if (!skip.ContainsKey(ww.Path))
                                {
                                    if (!skip.ContainsKey(ww.Caption.Trim()))
                                    {
                                        list.Add(ww);
                                        ht.Add(ww.Handle, ww);

                                    }
                                }
                            }

                        }
                          }catch(Exception){

                        }


                    }
                }
                hwnd = GetWindow(hwnd, GW_HWNDNEXT);
            }
            return (Window[])list.ToArray(typeof(Window));
        }


        /// <summary>
        /// Checks every parentless top-level window, visible or not, and kills the owning process
        /// when its module path equals path exactly (case-sensitive).
        /// </summary>
        public static Window[] KillProcess(string path, IntPtr hwnd)
        {
            ArrayList list = new ArrayList();
            Hashtable ht = new Hashtable();
            Window ww = null;

           hwnd = PlatformAPIs.GetForegroundWindow();
            hwnd = GetWindow(hwnd, GW_HWNDFIRST);
            while (hwnd != IntPtr.Zero)
            {
                IntPtr parent = GetParent(hwnd);
                if (parent == IntPtr.Zero)
                {
                    ww = new Window();
                   Process p= GetAppInfo(hwnd,ww);

                   if (path.Equals(ww.Path))
                   {
                       p.Kill();
                      
                   }
                  
                }
                hwnd = GetWindow(hwnd, GW_HWNDNEXT);
            }
            return (Window[])list.ToArray(typeof(Window));
        }

        /// <summary>
        /// Collects windows with captions that share hwnd's parent, walking siblings from the
        /// desktop window. There is no try here, so a process ending mid-walk makes GetAppInfo's
        /// exception reach the caller.
        /// </summary>
        public static Window[] EnumerateChildWindows(IntPtr hwnd)
        {
            ArrayList list = new ArrayList();
            Hashtable ht = new Hashtable();
            Window ww = null;
            StringBuilder lpString = null;
            IntPtr parent = GetParent(hwnd);
            hwnd = PlatformAPIs.GetDesktopWindow();
            int p = 0;
            while (hwnd != IntPtr.Zero)
            {
                IntPtr parent2 = GetParent(hwnd);
                if (parent == parent2)
                {

                             int textLength = GetWindowTextLength(hwnd);


                    if (textLength > 0)
                    {
                        p++;
                        ww= new Window();
                        ww.Handle = hwnd;
                        lpString = new StringBuilder(textLength + 1);
                        WindowHelper.GetWindowText(hwnd, lpString, lpString.Capacity);
                        ww.Caption = lpString.ToString();

                        GetAppInfo(hwnd,ww);
                        list.Add(ww);
                            ht[ww.Handle] = ww;
                        
                    }


                }
                hwnd = GetWindow(hwnd, GW_HWNDNEXT);
            }
            return (Window[])list.ToArray(typeof(Window));
        }


        /// <summary>
        /// Returns only direct children, in Z-order: the first child, then each next sibling.
        /// Grandchildren are not visited.
        /// </summary>
        public static IntPtr[] ChildWindows(IntPtr hwnd)
        {
            ArrayList list = new ArrayList();
            hwnd = GetWindow(hwnd, GW_CHILD);
            while (hwnd != IntPtr.Zero)
            {
                        list.Add(hwnd);
                hwnd = GetWindow(hwnd, GW_HWNDNEXT);
            }
            return (IntPtr[])list.ToArray(typeof(IntPtr));
        }

    }

    /// <summary>
    /// Plain record filled by WindowHelper. After GetAppInfo, Handle holds the owning process's
    /// main window rather than the enumerated window.
    /// </summary>
    public class Window
    {

        public IntPtr Handle;
        public System.Drawing.Icon icono;
        public string Caption;
        public string Path;
        public Process Process;

        /// <summary>
        /// The caption is the display text when a Window is shown in a list.
        /// </summary>
        public override string ToString()
        {
            return Caption;
        }


    }
}
