/*
 * Produces the current local time as text in a given format and notifies subscribers when that
 * text changes. A format containing "s" is added to the ListenerPool, whose Update polls GetValue
 * and raises the change. Any other format subscribes to the system's local-time notification
 * instead, and st_Changed raises Changed only when the formatted text differs from the cached
 * CurrentValue. RegisterUpdate must run before any notification arrives, because st_Changed
 * marshals through the pool it stores.
 */
using System;
using Microsoft.WindowsMobile.Status;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ThrottleLibrary.Util
{
    public class DateListener : Changeable
    {
        public event ThrottleChangedEventHandler Changed;
        private Boolean secondsUsed;
        private SystemState st;
        private ListenerPool ListenerPool;

        private String Format = "";
        private String CurrentValue = "";

        public DateListener(String format)
        {
            // Any "s" anywhere in the format, including inside literal text, sends this listener
            // to pool polling instead of the system time notification.
            secondsUsed = format.IndexOf("s") >= 0;
            this.Format = format;
            // This seeds the cache that st_Changed compares against, so the first notification
            // only fires if the text has really moved on.
            CurrentValue = (String)GetValue();
        }

        public void RaiseChange()
        {
            if (Changed != null)
            {
                Changed(this, new ThrottleChangedEventsArgs(GetValue()));

            }
        }
        public void RegisterUpdate(ListenerPool lp)
        {
            this.ListenerPool = lp;
            if (secondsUsed)
            {
                lp.Add(this);
            }
            else
            {
                if (lp.InvokeRequired)
                {
                    // The SystemState is created on the pool parent's thread when this is called
                    // from another thread.
                    lp.Invoke(new PlatformAPIs.VoidDelegate(InitState));
                }
                else
                {
                    InitState();
                }
                
            }
        }

        private void InitState()
        {
            st = new SystemState(SystemProperty.CurrentTimeLocal, true);
            st.Changed += new ChangeEventHandler(st_Changed);
        }

        void st_Changed(object sender, ChangeEventArgs args)
        {
			String formatted = (String)GetValue();
			// Time notifications that leave the formatted text unchanged are dropped, so a "HH:mm"
			// listener fires at most once per minute change.
			if(!formatted.Equals(CurrentValue))
			{
				CurrentValue = formatted;
				if (this.ListenerPool.InvokeRequired)
		        {
		            this.ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(RaiseChange));
					
		        }
		        else
		        {
		            RaiseChange();
		        }

            }

        }
        public void UnregisterUpdate(ListenerPool lp)
        {
            if (secondsUsed)
            {
                try
                {
                    lp.Remove(this);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // This only detaches the handler and does not touch the pool. It relies on
                // RegisterUpdate having created st.
                st.Changed -= new ChangeEventHandler(st_Changed);
            }
        }

        public Object GetValue()
        {

            String ret;
            // A lone "H" or "h" is not read as a custom pattern, so it is doubled and the padding
            // zero is stripped. For example, 09:30 with "H" gives "09" and then "9", 14:00 gives
            // "14", and midnight gives "00" and then "0".
            if (Format.Equals("H") || Format.Equals("h"))
            {
                ret = DateTimeExt.Now.ToString(Format + Format);
                if (ret.StartsWith("0"))
                {
                    ret = ret.Substring(1);
                }
            }
            else
            {
                ret = DateTimeExt.Now.ToString(Format);
            }
            return ret;
        }
    }
}
