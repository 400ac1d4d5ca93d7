// Stand-in for Microsoft.WindowsCE.Forms (the device's notification bubble and device events),
// which exists only on the device.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.WindowsCE.Forms {

    /// <summary>
    /// The device's notification bubble. Callers only fill it in; nothing here shows it.
    /// </summary>
    public class Notification {
        public string Caption { get; set; }
        public string Text { get; set; }
        /// <summary>Seconds the bubble stays up once shown.</summary>
        public int InitialDuration { get; set; }
    }

    public static class MobileDevice {
        static EventHandler hibernate;
        static Timer timer;
        static bool low;

        /// <summary>
        /// Raised when the machine runs low on memory, as the device does: available memory
        /// (MemAvailable in /proc/meminfo) falls under 5% of MemTotal. Checked every 2 s from the
        /// first subscription on; raised once each time memory becomes low.
        /// </summary>
        public static event EventHandler Hibernate {
            add {
                lock (typeof(MobileDevice)) {
                    hibernate += value;
                    if (timer == null)
                        timer = new Timer(Check, null, 0, 2000);
                }
            }
            remove {
                lock (typeof(MobileDevice)) {
                    hibernate -= value;
                }
            }
        }

        static void Check(object state) {
            long total = 0, available = -1;
            try {
                foreach (string line in File.ReadAllLines("/proc/meminfo")) {
                    string[] f = line.Split(new char[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f[0] == "MemTotal")
                        total = long.Parse(f[1]);
                    else if (f[0] == "MemAvailable")
                        available = long.Parse(f[1]);
                }
            } catch (IOException) {
                return;
            }
            bool now = available >= 0 && available * 20 < total;
            EventHandler h = null;
            lock (typeof(MobileDevice)) {
                if (now && !low)
                    h = hibernate;
                low = now;
            }
            if (h != null)
                h(null, EventArgs.Empty);
        }
    }
}
