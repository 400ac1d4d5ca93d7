/*
 * Builds the event bindings of an XML element. GetEvents walks the element's children after
 * FlowStatements.Filter, turns each "event" child into an Event and hands each "procedure" child
 * to Procedure.Add. Each typed Event parses its "action" children and registers ew_Exec in the
 * shared EventWrapper under its event kind, so raising that kind runs the actions in document
 * order. A GlobalChange event also subscribes to the Changeable values named by its "parameters"
 * text and reruns its actions whenever one of them changes; Dispose undoes those subscriptions.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using ThrottleLibrary.Componentes.Events;

namespace ThrottleLibrary.Componentes.Events
{
    public class Event: IDisposable    
    {
        /// <summary>
        /// The XML constructor matches these names case-insensitively against the "type" attribute.
        /// Click is 0, which is also the value evt keeps when no type is given.
        /// </summary>
        public enum EventNames
        {
            Click=0,
            GlobalChange,
            MouseOver,
            MouseDown,
            MouseUp,
            MouseMove,
            PageLoad,
            PageUnload,
            KeyPressed,
            ElementUpdate,
            PageShow,
            PageHide,
            Load,
            Unload,
            UpDownGesture,
            DownUpGesture,
            LeftRightGesture,
            RightLeftGesture,
            ChangeToLandscape,
            ChangeToPortrait,
            TapAndHold,
        }

        EventWrapper ew;
        EventNames evt;

        List<ThrottleLibrary.Util.Changeable> watched;
        ThrottleLibrary.Util.ListenerPool ListenerPool;

        public static EventWrapper GetEvents(XmlNode xn, ThrottleLibrary.Util.ListenerPool lp)
        {
            List<Event> Events = new List<Event>();
            EventWrapper ew = new EventWrapper(Events);
            if (xn != null) {
                foreach (XmlNode child in ThrottleLibrary.Util.FlowStatements.Filter(xn.ChildNodes, ThrottleLibrary.Util.Config.Current)) {
                    if (child.NodeType == XmlNodeType.Element) {
                        if (child.Name == "event") {
                            Events.Add(new Event(child, ew, lp));
                            // The type check matters because an event without a "type" attribute
                            // leaves evt at its default, Click, yet registers no listener; only a
                            // real Click event marks the wrapper clickable.
                            if (child.Attributes["type"] != null && Events[Events.Count - 1].evt == EventNames.Click) {
                                ew.Clickable = true;
                            }
                        }
                        if (child.Name == "procedure") {
                            Procedure.Add(child);
                        }
                    }
                }
            }
            return ew;
        }

        List<Action> Actions = new List<Action>();
        string param = "";
        
        /// <summary>
        /// Wraps one already built Action as a Click handler without reading XML; ListenerPool and
        /// watched stay null, so Dispose does nothing for it.
        /// </summary>
        public Event(Action action, EventWrapper ew)
        {
            evt = EventNames.Click; Actions.Add(action);
            ew.EventListeners.Add(EventNames.Click, new EventWrapper.ThrottleEventHandler(ew_Exec));
        }

        public Event(XmlNode xn, EventWrapper ew, ThrottleLibrary.Util.ListenerPool lp)
        {
            
            
            this.ListenerPool = lp;
            XmlAttribute atr = xn.Attributes["type"];
            if (xn.Attributes["parameters"] != null) {
                param = xn.Attributes["parameters"].InnerText;
            }

            if (atr != null) {
                // Enum.Parse throws ArgumentException for a name not in EventNames, so an unknown
                // type aborts the whole GetEvents call.
                evt = (EventNames)Enum.Parse(typeof(EventNames), atr.InnerText, true);
                this.ew = ew;
                foreach (XmlNode child in ThrottleLibrary.Util.FlowStatements.Filter(xn.ChildNodes, ThrottleLibrary.Util.Config.Current)) {
                    if (child.NodeType == XmlNodeType.Element && child.Name=="action") { // MUST BE ACTION
                        Actions.Add(new Action(child, ThrottleLibrary.Util.Config.Current));
                    }
                }
                ew.EventListeners.Add(evt, new EventWrapper.ThrottleEventHandler(ew_Exec));
                if (evt == EventNames.GlobalChange) {
                    // ReplaceSpecial fills watched from the parameters text; each watched value is
                    // registered with the same pool that Dispose later unregisters from.
                    ThrottleLibrary.Util.StateHelper.ReplaceSpecial(param, out watched, lp);
                    foreach(ThrottleLibrary.Util.Changeable change in watched){
                        change.RegisterUpdate(lp);
                        change.Changed += new ThrottleLibrary.Util.ThrottleChangedEventHandler(c_Changed);
                    }
                }
            }
        }

        void c_Changed(ThrottleLibrary.Util.Changeable sender, ThrottleLibrary.Util.ThrottleChangedEventsArgs args)
        {
            // Change notifications carry no info dictionary, so the actions run with null Info.
            ew_Exec(null, new ThrottleEventArgs(this), null);
        }

        void ew_Exec(EventWrapper sender, ThrottleEventArgs args, Dictionary<string, string> Info)
        {
            foreach (Action ac in Actions) {
                ac.Execute(Info);
            }
        }

    
        #region IDisposable Members

        public void Dispose()
        {
            if (watched != null) {
                System.Diagnostics.Debug.WriteLine("Removing GlobalChange listener");
                foreach(ThrottleLibrary.Util.Changeable change in watched){
                    change.UnregisterUpdate(this.ListenerPool);
                    change.Changed -= new ThrottleLibrary.Util.ThrottleChangedEventHandler(c_Changed);
                }
            }
        }

        #endregion
    }
}
