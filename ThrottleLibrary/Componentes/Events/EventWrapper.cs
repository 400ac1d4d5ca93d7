using System.Collections.Generic;

namespace ThrottleLibrary.Componentes.Events
{
    /// <summary>
    /// The events of one component: one handler (or a chain of them) per event name, run by
    /// RaiseEvent. Clickable tells that a click event is among them.
    /// </summary>
    public class EventWrapper
    {
        public delegate void ThrottleEventHandler(EventWrapper sender, ThrottleEventArgs args, Dictionary<string, string> Info);

        public bool Clickable = false;
        public EventDictionary EventListeners = new EventDictionary();
        private List<Event> events;

        /// <summary>
        /// The list is the one the events are added to while the node is read.
        /// </summary>
        public EventWrapper(List<Event> events)
        {
            this.events = events;
        }

        public bool RaiseEvent(Event.EventNames evt, object sender)
        {
            return RaiseEvent(evt, sender, new Dictionary<string, string>());
        }

        /// <summary>
        /// Runs the handlers of evt with the sender and the extra values (placeholders #@key# of the
        /// actions). Returns false when no handler takes that event, so the caller does its default.
        /// </summary>
        public bool RaiseEvent(Event.EventNames evt, object sender, Dictionary<string, string> Info)
        {
            ThrottleEventHandler handler;
            if (!EventListeners.TryGetValue(evt, out handler))
            {
                return false;
            }
            handler(this, new ThrottleEventArgs(sender), Info);
            return true;
        }
    }
}
