/*
 * Maps each event name to one handler, merging handlers registered under the same name into a
 * multicast delegate instead of rejecting the duplicate key.
 */
using System.Collections.Generic;

namespace ThrottleLibrary.Componentes.Events
{
    public class EventDictionary : Dictionary<Event.EventNames, EventWrapper.ThrottleEventHandler>
    {
        public void Add(Event.EventNames key, EventWrapper.ThrottleEventHandler value)
        {
            if (value == null)
                return;

            if (!this.ContainsKey(key))
            {
                this[key] = value;
            }
            else
            {
                this[key] = (EventWrapper.ThrottleEventHandler)EventWrapper.ThrottleEventHandler.Combine(this[key], value);
            }
        }
    }
}
