using System;
using System.Collections.Generic;
using jalvoLio.Utils;

namespace jalvoLio.Events
{
    /// <summary>
    /// Base jalvoLio Metrics Events
    /// </summary>
    public partial class Metrics : IDispatcher
    {
        /// <summary>
        /// Event Types
        /// </summary>
        public enum EventType
        {
            BeforeDispatch,
            Dispatch
        }
        /// <summary>
        /// Metrics Event
        /// </summary>
        public class Event : IEvent
        {
            /// <summary>
            /// Metric Event type
            /// </summary>
            private string type;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"></param>
            public Event(string type)
            {
                this.Type = type;
            }
            /// <summary>
            /// Gets / sets the type
            /// </summary>
            /// <value></value>
            public string Type
            {
                get
                {
                    return type;
                }

                set
                {
                    type = value;
                }
            }
        }
        /// <summary>
        /// Event object
        /// </summary>
        public class EventArgs : System.EventArgs, IEventArgs
        {
            /// <summary>
            /// Event object
            /// </summary>
            private IEvent _event;
            /// <summary>
            /// The UNIX timestamp for when the event has been created
            /// </summary>
            private long created;
            /// <summary>
            /// Whether the event can be canceled
            /// </summary>
            private bool cancel;
            /// <summary>
            /// Additional args of the event
            /// </summary>
            private Dictionary<String, String> details;
            /// <summary>
            /// Constructor
            /// </summary>
            public EventArgs(IEvent e, Dictionary<String, String> details)
            {
                this.Event = e;
                Created = jalvoLio.Utils.Date.UnixTime();
                // True means the event is still live; CancelEvent sets it to false.
                Cancel = true;
                // Detail keys are compared case-insensitively, so "Name" and "name" collapse into
                // one entry and the later value wins.
                Details = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                if (details != null)
                {
                    foreach (KeyValuePair<string, string> d in details)
                    {
                        Details[d.Key] = d.Value;
                    }
                }
            }
            public EventArgs(IEvent e) : this(e, new Dictionary<string , string>()) { }
            /// <summary>
            /// Gets/ set the event
            /// </summary>
            public IEvent Event
            {
                get
                {
                    return _event;
                }

                set
                {
                    _event = value;
                }
            }
            /// <summary>
            /// Gets / sets the created date
            /// </summary>
            public long Created
            {
                get
                {
                    return created;
                }

                set
                {
                    created = value;
                }
            }
            /// <summary>
            /// Gets / sets the cancel param
            /// </summary>
            public bool Cancel
            {
                get
                {
                    return cancel;
                }

                set
                {
                    cancel = value;
                }
            }
            /// <summary>
            /// Gets / sets the details 
            /// </summary>
            public Dictionary<String, String> Details
            {
                get
                {
                    return details;
                }

                set
                {
                    details = value;
                }
            }
            /// <summary>
            /// Cancels the event
            /// </summary>
            public void CancelEvent()
            {
                // Cancelling sets the flag to false, the inverse of what the name suggests.
                cancel = false;
            }
        }
        public delegate void EventHandler(jalvoLio.Events.Metrics.IEventArgs a, IMeasurement m);
        /// <summary>
        /// Fires when a new event is about to be generated
        /// </summary>
        public event EventHandler BeforeDispatch;

        public virtual void OnBeforeDispatch(jalvoLio.Events.Metrics.IEventArgs a, IMeasurement m)
        {
            if (BeforeDispatch != null)
            {
                BeforeDispatch(a, m);
            }
        }
        /// <summary>
        /// Fires when a new event is about to be generated
        /// </summary>
        public event EventHandler Dispatch;

        public virtual void OnDispatch(jalvoLio.Events.Metrics.IEventArgs a, IMeasurement m)
        {
            if (Dispatch != null)
            {
                Dispatch(a, m);
            }
        }
        public Metrics()
        {
            // Default virtual callbacks are subscribed so subclasses can override them without
            // attaching handlers.
            BeforeDispatch += new EventHandler(OnBeforeDispatchCallback);
            Dispatch += new EventHandler(OnDispatchCallback);
        }
        /// <summary>
        /// Calls the approriate dispatching mecahnism
        /// </summary>
        /// <param name="a"></param>
        /// <param name="m"></param>
        public void notify(Metrics.IEventArgs a, IMeasurement m)
        {
            // Null when the event is not a Metrics.Event, which makes the type assignments below
            // throw.
            Event e = a.Event as Event;
            // Advances a small state machine: any other type becomes BeforeDispatch,
            // BeforeDispatch becomes Dispatch, and Dispatch stops. Calling notify twice therefore
            // fires both phases once each.
            switch (a.Event.Type)
            {
                case "Dispatch":
                    break;
                case "BeforeDispatch":
                    // The type is changed before the handlers run, so handlers see the new phase.
                    e.Type = EventType.Dispatch.ToString();
                    OnDispatch(a, m);
                    break;
                default:
                    e.Type = EventType.BeforeDispatch.ToString();
                    OnBeforeDispatch(a, m);
                    break;
            }
        }
        public virtual void OnBeforeDispatchCallback(jalvoLio.Events.Metrics.IEventArgs a, IMeasurement m) { }
        public virtual void OnDispatchCallback(jalvoLio.Events.Metrics.IEventArgs a, IMeasurement m) { }
    }
}
