using System;
using System.Collections.Generic;
using jalvoLio.Products;

namespace jalvoLio.Events
{
    /// <summary>
    /// Base Class for The App Product
    /// </summary>
    public class Applications : DAx
    {
        /// <summary>
        /// Event Types
        /// </summary>
        public enum EventType
        {
            Start,
            Stop,
            Install,
            Uninstall,
            Update,
            NetworkUp,
            NetworkDown,
            View,
            Custom,
            Hidden
        }
        /// <summary>
        /// The Event for the App
        /// </summary>
        public class Event : DAx.Event
        {
            /// <summary>
            /// App Specific event type
            /// </summary>
            public String Name { get; set; }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"></param>
            public Event(EventType type, DAx.EventType DAxType) : base(DAxType) {
                this.Name = type.ToString();
            }
            /// <summary>
            /// Hidden and Custom map to the DAx hidden type; every other app event counts as a
            /// view.
            /// </summary>
            public Event(EventType type): this(type, type == EventType.Hidden || type == EventType.Custom ? DAx.EventType.Hidden : DAx.EventType.View){}
        }
        /// <summary>
        /// Event Args
        /// </summary>
        public class EventArgs : DAx.EventArgs
        {
            /// <summary>
            /// Specifc Event for the app
            /// </summary>
            public EventType EventType;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"></param>
            /// <param name="e"></param>
            public EventArgs(EventType type, Event e, Dictionary<string, string> details) : base(type == EventType.Hidden || type == EventType.Custom ? DAx.EventType.Hidden :DAx.EventType.View, e, details) {
                EventType = type;
                // Copies the details a second time; the base constructor already did, so this only
                // overwrites with the same values. A null details throws here.
                foreach (KeyValuePair<string, string> d in details)
                {
                    Details[d.Key] =  d.Value;
                }
            }
            /// <summary>
            /// With no type given, the event is recorded as a View.
            /// </summary>
            public EventArgs(Event e, Dictionary<string, string> details) : this(EventType.View, e, details) { }
            public EventArgs(Event e) : this(e, new Dictionary<string, string>()) { }
            public EventArgs(Event e, long date) : this(e, new Dictionary<string, string>()) { Created = date; }
            /// <summary>
            /// Automatically converts the event name into an event
            /// 
            /// Used for all standard JalvoLio events
            /// </summary>
            /// <param name="t"></param>
            public EventArgs(EventType t): this(t, new Event(t), new Dictionary<string,string>()){}
            /// <summary>
            /// Overrides the creation time for events replayed with an earlier timestamp.
            /// </summary>
            public EventArgs(EventType t, long date): this(t) { Created = date; }
            /// <summary>
            /// View Details
            /// </summary>
            public string PageName { get; set; }
        }
        public delegate void EventHandler(EventArgs a, Products.Applications.Measurement m);
        /// <summary>
        /// Fires when the app has been started
        /// </summary>
        public event EventHandler Start;
        protected virtual void OnStart(EventArgs a, Products.Applications.Measurement m)
        {
            if (Start != null)
            {
                Start(a, m);
            }
        }
        /// <summary>
        /// Fires when the app has been stopped
        /// </summary>
        public event EventHandler Stop;
        protected virtual void OnStop(EventArgs a, Products.Applications.Measurement m)
        {
            if (Stop != null)
            {
                Stop(a, m);
            }
        }
        /// <summary>
        /// Fires when the app has been installed
        /// </summary>
        public event EventHandler Install;
        protected virtual void OnInstall(EventArgs a, Products.Applications.Measurement m)
        {
            if (Install != null)
            {
                Install(a, m);
            }
        }
        /// <summary>
        /// Sfires when the app has been uninstalled
        /// </summary>
        public event EventHandler Uninstall;
        protected virtual void OnUninstall(EventArgs a, Products.Applications.Measurement m)
        {
            if (Uninstall != null)
            {
                Uninstall(a, m);
            }
        }
        /// <summary>
        /// Fires when the app has been updated
        /// </summary>
        public event EventHandler Update;
        protected virtual void OnUpdate(EventArgs a, Products.Applications.Measurement m)
        {
            if (Update != null)
            {
                Update(a, m);
            }
        }
        /// <summary>
        /// Fires when the network is up
        /// </summary>
        public event EventHandler NetworkUp;
        protected virtual void OnNetworkUp(EventArgs a, Products.Applications.Measurement m)
        {
            if (NetworkUp != null)
            {
                NetworkUp(a, m);
            }
        }
        /// <summary>
        /// Fires when the network is down
        /// </summary>
        public event EventHandler NetworkDown;
        protected virtual void OnNetworkDown(EventArgs a, Products.Applications.Measurement m)
        {
            if (NetworkDown != null)
            {
                NetworkDown(a, m);
            }
        }
        /// <summary>
        /// Fires when the app is viewed
        /// </summary>
        public new event EventHandler View;
        protected virtual void OnView(EventArgs a, Products.Applications.Measurement m)
        {
            if (View != null)
            {
                View(a, m);
            }
        }
        /// <summary>
        /// Fires when a custom app event has occured
        /// </summary>
        public event EventHandler CustomEvent;
        protected virtual void OnCustomEvent(EventArgs a, Products.Applications.Measurement m)
        {
            if (CustomEvent != null)
            {
                CustomEvent(a, m);
            }
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Applications() { }
        /// <summary>
        /// Main App Dispatcher
        /// 
        /// Converts the arguments into measurements and enqueues the measurements for processing
        /// </summary>
        public new class Dispatcher : Applications, IDispatcher
        {
            /// <summary>
            /// Default Constructor
            /// </summary>
            public Dispatcher():base(){}
            /// <summary>
            /// Notify the observers
            /// </summary>
            /// <param name="type">The event type</param>
            public void notify(EventType type)
            {
                notify(type, new Dictionary<String, String>());
            }
            public void notify(EventType type, Dictionary<String, String>details)
            {
                // Events and their arguments are built from the same type, so the app and DAx
                // types stay consistent.
                EventArgs args = new EventArgs(type , new Event(type), details);
                Products.Applications.Measurement m;
                // Only Start gets the specialised measurement; every other type uses the plain
                // one.
                switch (type)
                {
                    case EventType.Start:
                        m = new Products.Applications.AppStartMeasurement(args);
                        break;
                    default:
                        m = new Products.Applications.Measurement(args);
                        break;
                }
                this.notify(args, m);
                
            }
            /// <summary>
            /// Fires the hooks
            /// </summary>
            /// <param name="a"></param>
            public void notify(EventArgs a, Products.Applications.Measurement m)
            {
                // Fires BeforeDispatch before the app-specific handlers, then Dispatch below, then
                // queues the measurement.
                base.notify(a, m);
                // Hidden has no case here, so it fires no app-level handler but is still queued.
                switch (a.EventType)
			    {
    			    case EventType.Start:
                        OnStart(a, m);
		                break;
    	            case EventType.Stop:
                        OnStop(a, m);
	                    break;
                    case EventType.Install:
                        OnInstall(a, m);
                        break;
                    case EventType.Uninstall:
                        OnUninstall(a, m);
                        break;
                    case EventType.Update:
                        OnUpdate(a, m);
                        break;
                    case EventType.NetworkUp:
                        OnNetworkUp(a, m);
                        break;
                    case EventType.NetworkDown:
                        OnNetworkDown(a, m);
                        break;
                    case EventType.View:
                        OnView(a, m);
                        break;
                    case EventType.Custom:
                        OnCustomEvent(a, m);
                        break;
                }
                base.notify(a, m);
                // Add measurement to the Queue
                jalvoLio.DAx.Queue.Enqueue(m);
            }
        }
    }
}
