// Stand-in for Microsoft.WindowsMobile.Status (the device's system state and registry change
// notifications), which exists only on the device. SystemState follows the local clock;
// RegistryState polls a value through Microsoft.Win32.Registry.
using System;
using System.Collections;
using System.Threading;
using Microsoft.Win32;

namespace Microsoft.WindowsMobile.Status {

    public enum SystemProperty {
        CurrentTimeLocal
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class ChangeEventArgs : EventArgs {
    }

    /// <summary>
    /// CurrentTimeLocal: Changed is raised once each time the local clock enters a new minute.
    /// </summary>
    public class SystemState {
        Timer timer;
        DateTime minute;

        public event ChangeEventHandler Changed;

        /// <summary>The watch is always on; trackValue does not change it.</summary>
        public SystemState(SystemProperty property, bool trackValue) {
            minute = Minute(DateTime.Now);
            timer = new Timer(Tick, null, UntilNextMinute(), Timeout.Infinite);
        }

        /// <summary>
        /// CurrentTimeLocal: the time now as an 8-byte file time (the form callers read with
        /// DateTime.FromFileTime).
        /// </summary>
        public static object GetValue(SystemProperty property) {
            return BitConverter.GetBytes(DateTime.Now.ToFileTime());
        }

        static DateTime Minute(DateTime t) {
            return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);
        }

        static int UntilNextMinute() {
            DateTime now = DateTime.Now;
            return (int)(Minute(now).AddMinutes(1) - now).TotalMilliseconds + 1;
        }

        void Tick(object state) {
            DateTime m = Minute(DateTime.Now);
            // A timer that wakes a little early sees the same minute and just waits again.
            if (m != minute) {
                minute = m;
                ChangeEventHandler h = Changed;
                if (h != null)
                    h(this, new ChangeEventArgs());
            }
            timer.Change(UntilNextMinute(), Timeout.Infinite);
        }
    }

    /// <summary>
    /// Watches one registry value (key is a full path such as "HKEY_LOCAL_MACHINE\System\State")
    /// by reading it every 500 ms; Changed is raised when it differs from the last read, including
    /// when it appears or disappears. Each read opens the key and closes it again: Mono keeps the
    /// values of an open key cached, and would miss another program's writes.
    /// </summary>
    public class RegistryState : IDisposable {
        RegistryKey root;
        string key;
        string valueName;
        object last;
        Timer timer;

        public event ChangeEventHandler Changed;

        /// <summary>The watch is always on; trackValue does not change it.</summary>
        public RegistryState(string key, string valueName, bool trackValue) {
            foreach (RegistryKey r in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine, Registry.ClassesRoot, Registry.Users })
                if (key.StartsWith(r.Name + "\\", StringComparison.OrdinalIgnoreCase))
                    root = r;
            this.key = key.Substring(root.Name.Length + 1);
            this.valueName = valueName;
            last = Read();
            timer = new Timer(Poll, null, 500, 500);
        }

        object Read() {
            using (RegistryKey k = root.OpenSubKey(key))
                return k == null ? null : k.GetValue(valueName);
        }

        void Poll(object state) {
            lock (this) {
                object now;
                try {
                    now = Read();
                } catch (Exception) {
                    // A failed read (e.g. the registry file being rewritten) is retried next tick.
                    return;
                }
                if (StructuralComparisons.StructuralEqualityComparer.Equals(last, now))
                    return;
                last = now;
            }
            ChangeEventHandler h = Changed;
            if (h != null)
                h(this, new ChangeEventArgs());
        }

        public void Dispose() {
            timer.Dispose();
        }
    }
}
