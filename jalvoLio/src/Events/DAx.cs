using System;
using System.Collections.Generic;

namespace jalvoLio.Events
{
    /// <summary>
    /// Base for all DAx Events
    /// </summary>
    public class DAx : Metrics
    {
        /// <summary>
        /// DAx Event Types
        /// </summary>
        public enum EventType
        {
            View,
            Hidden
        }
        /// <summary>
        /// Event for a dispatched DAx Event
        /// </summary>
        public class Event : Metrics.Event
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"></param>
            public Event(EventType type) : base(type.ToString().ToLower()) { }
        }
        /// <summary>
        /// Self-Childdefined EventArgs
        /// </summary>
        public class EventArgs : Metrics.EventArgs
        {
            public EventType EventType;
            public EventArgs(EventType type, Event e, Dictionary<string, string> details): base(e, details)
            {
                EventType = type;
            }
            /// <summary>
            /// Default View Event Args
            /// </summary>
            /// <param name="e"></param>
            /// <param name="details"></param>
            public EventArgs(Event e, Dictionary<string, string> details): this(EventType.View, e, details) { }
            public EventArgs(Event e) : this(e, new Dictionary<string, string>()) { }
            public EventArgs(Event e, long date): this(e, new Dictionary<string, string>()){
                Created = date;
            }
        }
        public delegate void EventHandler(Metrics.IEventArgs a, IMeasurement m);
        /// <summary>
        /// Views the app
        /// </summary>
        public event EventHandler View;

        protected virtual void OnView(Metrics.IEventArgs a, IMeasurement m)
        {
            if (View != null)
            {
                View(a, m);
            }
        }

        /// <summary>
        /// Hides the App
        /// </summary>
        public event EventHandler Hidden;

        protected virtual void OnHidden(Metrics.IEventArgs a, IMeasurement m)
        {
            if (Hidden != null)
            {
                Hidden(a, m);
            }
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DAx() { }
        /// <summary>
        /// A DAx Dispatcher
        /// </summary>
        public class Dispatcher : DAx, IDispatcher
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public Dispatcher(): base() {
                BeforeDispatch += new Metrics.EventHandler(Dispatcher_BeforeDispatch);
            }

            void Dispatcher_BeforeDispatch(Metrics.IEventArgs a, IMeasurement m)
            {
                // Enqueues an extra measurement ahead of the current one when it carries an
                // ns_rehydrated label and a stored lastTimeout exists.
                if (m.GetLabel("ns_rehydrated").Count >0 && !String.IsNullOrEmpty(jalvoLio.Utils.Storage.get("lastTimeout").ToString())){
                    jalvoLio.DAx.Queue.Enqueue(new RehydratedMeasurement(jalvoLio.Utils.Storage.get("lastTimeout").ToString()));
                }
            }
            /// <summary>
            /// Notify the observers
            /// </summary>
            /// <param name="type"></param>
            public void notify(EventType type)
            {
                notify(type, new Dictionary<String, string>());
            }
            public void notify(EventType type, Dictionary<String, String> details){
                DAx.EventArgs e = new DAx.EventArgs(type, new Event(type), details);
                jalvoLio.DAx.Measurement m = new jalvoLio.DAx.Measurement(e);
                this.notify(e, m);
            }
            /// <summary>
            /// Fires the hooks
            /// </summary>
            /// <param name="a"></param>
            public void notify(DAx.EventArgs a, jalvoLio.DAx.Measurement m)
            {
                // First call fires BeforeDispatch, the second below fires Dispatch, with the
                // type-specific handlers in between.
                base.notify(a,m);
                switch (a.EventType)
                {
                    case EventType.View:
                        OnView(a, m);
                        break;
                    case EventType.Hidden:
                        OnHidden(a, m);
                        break;
                }
                // Runs the Dispatch phase after the type-specific handlers have had a chance to
                // change the measurement.
                base.notify(a, m);
                // Add measurement to the Queue
                jalvoLio.DAx.Queue.Enqueue(m);
            }
        }
    }
}
