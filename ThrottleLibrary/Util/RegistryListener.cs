/*
 * Exposes a registry value as changeable text: either its plain string form or, for type "date",
 * an 8-byte tick count decoded to a local date and formatted. The key path may itself contain
 * placeholders. When one of those dependencies changes, the path is expanded again, the registry
 * watch is recreated, and Changed is raised. The watch is a RegistryState created on the pool
 * parent's thread. RegisterUpdate must run first, because every callback marshals through the pool
 * it stores.
 */
using System;
using Microsoft.WindowsMobile.Status;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;


namespace ThrottleLibrary.Util
{
    public class RegistryListener : Util.Changeable
    {
        public event ThrottleChangedEventHandler Changed;
        public List<Changeable> dependencies;

        public enum RegistryType
        {
            normal,
            date
        }

        /// <summary>
        /// The value 0 is RegistryType.normal.
        /// </summary>
        private RegistryType type = 0;
        private String Key = "";
        private String OrigKey = "";
        private String Format = "";

        internal RegistryListener(String key, String type, String format)
        {
            Format = format;
            // Commas escaped as "$$$$$" by pReplaceSpecial in nested placeholders are restored
            // before expansion.
            OrigKey = key.Replace("$$$$$", ",");
            // The key is expanded once with no pool. The dependencies it returns are only
            // subscribed and registered in RegisterUpdate.
            Key = StateHelper.ReplaceSpecial(OrigKey, out dependencies, null).ToString();
            // Any type text beginning with "date" selects decoding; everything else reads as plain
            // text.
            if (type != null && type.Length > 0 && type.StartsWith("date"))
            {
                this.type = RegistryType.date;

            }


        }
        private RegistryState rs;
        private ListenerPool ListenerPool;

        private void InitState()
        {
            // The expanded key must contain a backslash, which separates the key path from the
            // value name; without one, Substring throws.
            int pos = Key.LastIndexOf("\\");
            rs = new RegistryState(this.Key.Substring(0, pos), this.Key.Substring(pos + 1), true);
            rs.Changed += new ChangeEventHandler(Registry_Change);
        }

        void c_Changed(Changeable sender, ThrottleChangedEventsArgs args)
        {
            // The path is rebuilt from OrigKey with the dependencies' current values.
            Key = StateHelper.ReplaceSpecial(OrigKey).ToString();
            if (rs != null)
            {
                // The old watch is detached and disposed before a watch is created for the new
                // path.
                rs.Changed -= new ChangeEventHandler(Registry_Change);
                rs.Dispose();
            }
            if (this.ListenerPool.InvokeRequired)
            {
                this.ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(InitState));
            }
            else
            {
                InitState();
            }
            // Changed is raised after the new watch exists, so listeners reading GetValue see the
            // value at the new path.
            if (this.ListenerPool.InvokeRequired)
            {
                this.ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(RaiseChange));

            }
            else
            {
                RaiseChange();
            }


        }

        public void RegisterUpdate(ListenerPool lp)
        {
            this.ListenerPool = lp;
            if (lp.InvokeRequired)
            {
                lp.Invoke(new PlatformAPIs.VoidDelegate(InitState));
            }
            else
            {
                InitState();
            }
            foreach (Changeable c in dependencies)
            {
                c.Changed += new ThrottleChangedEventHandler(c_Changed);
                c.RegisterUpdate(lp);
            }
        }
        public void UnregisterUpdate(ListenerPool lp)
        {
            try
            {
                foreach (Changeable c in dependencies)
                {
                    c.UnregisterUpdate(lp);
                    c.Changed -= new ThrottleChangedEventHandler(c_Changed);
                }
            }
            catch (Exception ex)
            {
            }
            // rs is null when InitState never ran; otherwise the watch is detached and disposed
            // here.
            if (rs != null)
            {
                rs.Changed -= new ChangeEventHandler(Registry_Change);
                rs.Dispose();
            }
        }

        public void RaiseChange()
        {
            if (Changed != null)
            {
                // Unlike DummyChangeable and ExpresionChangeable, this passes the current value in
                // the event arguments.
                Changed(this, new ThrottleChangedEventsArgs( GetValue()));
            }
        }

        private void Registry_Change(object o, ChangeEventArgs args)
        {
            if (this.ListenerPool.InvokeRequired)
            {
                this.ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(RaiseChange));

            }
            else
            {
                RaiseChange();
            }
        }

        public Object GetValue()
        {
            Object ret = "";
            try
            {
                // readKey returns "" for a missing value, so in date mode the byte-array cast
                // below fails and the catch yields "".
                Object val = RegHelper.readKey(Key);
                switch (type)
                {
                    case RegistryType.date:

                        try
                        {
                            if (val == null)
                            {
                                ret = "";
                                break;
                            }
                            // The first 8 bytes are read as a tick count. A value shorter than 8
                            // bytes, or one that is not a byte array, throws and gives "".
                            long longdate = (Int64)BitConverter.ToUInt64((Byte[])val, 0);
                            DateTime date = new DateTime(longdate, DateTimeKind.Unspecified);

                            // The ticks count from 1601 but DateTime counts from year 1, so adding
                            // 1600 years moves the date onto the right epoch. ToLocalTime then
                            // treats the Unspecified kind as UTC.
                            date = date.AddYears(1600);
                            date = date.ToLocalTime();

                            ret = date.ToString(Format);

                        }
                        catch (Exception ex3)
                        {
                            ret = "";
                        }


                        break;

                    default:
                        if (val == null)
                        {
                            ret = "";
                        }
                        else
                        {
                            ret = val.ToString();
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the value reads as "".
                Debug.WriteLine("GetValue Reg: " + ex);
            }



            return ret;
        }
    }
}
