/*
 * Exposes one Windows Mobile system state property as a Changeable. The constructor resolves the
 * property from its name, and GetValue reads the live value on every call. RegisterUpdate must run
 * before any change can be reported: it keeps the ListenerPool and creates the SystemState on that
 * pool's thread. Each notification then goes back through the pool to RaiseChange, which hands the
 * new value to the Changed subscribers. UnregisterUpdate detaches the handler if a SystemState was
 * made.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsMobile.Status;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// A system state property ("#$SystemState,Name#", Name as in SystemProperty, in any case) as a
    /// Changeable: its value is the property's current value, and Changed follows the system's
    /// notifications, raised on the pool parent's thread.
    /// </summary>
    public class SystemPropertyWrapper : Changeable
    {
        /// <summary>
        /// The fields follow the native structure's order, and Sequential layout keeps that order
        /// for GlobalMemoryStatus to fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }

        [DllImport("coredll")]
        public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        public event ThrottleChangedEventHandler Changed;
        private SystemProperty property;
        private SystemState st;
        private ListenerPool ListenerPool;

        public SystemPropertyWrapper(String name)
        {
            // The match ignores case, so "powerbatterystrength" resolves to PowerBatteryStrength;
            // a name that is not a member of SystemProperty throws ArgumentException here.
            property = (SystemProperty)Enum.Parse(typeof(SystemProperty), name, true);
        }

        public Object GetValue()
        {
            return SystemState.GetValue(property);
        }

        public void RaiseChange()
        {
            // With no subscribers the value is not read at all.
            if (Changed != null)
            {
                Changed(this, new ThrottleChangedEventsArgs(GetValue()));
            }
        }

        public void RegisterUpdate(ListenerPool lp)
        {
            this.ListenerPool = lp;
            // As in DateListener, the SystemState is created on the pool parent's thread.
            if (lp.InvokeRequired)
            {
                lp.Invoke(new PlatformAPIs.VoidDelegate(InitState));
            }
            else
            {
                InitState();
            }
        }

        private void InitState()
        {
            st = new SystemState(property, true);
            st.Changed += new ChangeEventHandler(st_Changed);
        }

        void st_Changed(object sender, ChangeEventArgs args)
        {
            // The notification may come on another thread, so Changed is always raised on the
            // pool's thread.
            if (this.ListenerPool.InvokeRequired)
            {
                this.ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(RaiseChange));
            }
            else
            {
                RaiseChange();
            }
        }

        public void UnregisterUpdate(ListenerPool lp)
        {
            if (st != null)
            {
                // A new delegate over the same instance method compares equal, so this removes the
                // handler that InitState added.
                st.Changed -= new ChangeEventHandler(st_Changed);
            }
        }
    }
}
