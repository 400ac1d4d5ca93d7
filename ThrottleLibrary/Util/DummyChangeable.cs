/*
 * Holds a text whose "#$...#" placeholders are expanded through StateHelper.ReplaceSpecial, and
 * records the changeables that text depends on. RegisterUpdate subscribes to each dependency and
 * registers it with the pool. Any dependency change then re-expands the original text, stores it,
 * and raises Changed with null arguments. GetValue expands the stored, already-expanded text once
 * more on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ThrottleLibrary.Util
{
    public class DummyChangeable : Changeable
    {
        private Object value;
        private String original = "";
        public List<Changeable> dependencies;

        public void SetValue(Object val)
        {
            value = val;
        }

        public DummyChangeable(Object o)
        {
            // "$$$$$" is the comma escape that pReplaceSpecial puts into nested placeholders, so
            // commas are restored here. The argument must be a string.
            original = ((String)o).Replace("$$$$$", ",");
            // Passing a null pool collects the dependencies without registering them. Registration
            // happens later, in RegisterUpdate.
            SetValue(StateHelper.ReplaceSpecial(original, out dependencies, null).ToString());
        }

        private void c_Changed(Changeable sender, ThrottleChangedEventsArgs args)
        {
            SetValue(StateHelper.ReplaceSpecial(original).ToString());
            RaiseChange();
        }

        public event ThrottleChangedEventHandler Changed;

        public Object GetValue()
        {
            return StateHelper.ReplaceSpecial((String)value);
        }

        public void RaiseChange()
        {
            if (Changed != null)
            {
                // Listeners get no value in the arguments and must call GetValue themselves.
                Changed(this, null);
            }
        }
        public void RegisterUpdate(ListenerPool lp)
        {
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
        }
    }
}
