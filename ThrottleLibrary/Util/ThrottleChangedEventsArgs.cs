/*
 * Carries the value that a changeable reports with its Changed event; DateListener and
 * RegistryListener fill it, while other changeables pass null arguments.
 */
using System;
namespace ThrottleLibrary.Util
{

    public class ThrottleChangedEventsArgs : EventArgs
    {
        private object value;

        public object NewValue { get { return value; } }

        public ThrottleChangedEventsArgs(object value)
            : base()
        {
            this.value = value;
        }
    }
}
