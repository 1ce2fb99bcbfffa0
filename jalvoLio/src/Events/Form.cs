/*
 * Adds form events on top of the Events.DAx types: Submit, Abandon and Failure each keep a
 * subscriber list with lock-free add and remove. The nested Dispatcher builds EventArgs and a
 * Products.Form.Measurement for a form event type. It raises the matching event so subscribers see
 * that measurement, then places it on the DAx measurement queue.
 */
using System;
using System.Collections.Generic;
using jalvoLio.Labels;

namespace jalvoLio.Events
{
	public class Form : DAx
	{
		public delegate void EventHandler(EventArgs a, Products.Form.Measurement m);

		public enum EventType { Submit, Abandon, Failure };
		
		event EventHandler submitEvent;
		public event EventHandler Submit 
		{
			// Lock-free subscribe: combine with the delegate last read and swap only if the field
			// still holds it; if another thread changed it meanwhile, CompareExchange returns the
			// newer delegate and the loop retries, so no subscriber is lost.
			add
            {
                EventHandler handler = submitEvent;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler result = (EventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref submitEvent, result, assumed);
                }
                while (handler != assumed);
			}
			// Same retry loop as add, using Delegate.Remove; removing a handler that isn't
			// subscribed leaves the list unchanged.
			remove
            {
                EventHandler handler = submitEvent;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler result = (EventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref submitEvent, result, assumed);
                }
                while (handler != assumed);
			}
		}
		
		protected virtual void OnSubmit(EventArgs a, Products.Form.Measurement m)
		{
			// Copying the field first means a handler removed on another thread between the null
			// check and the call can't leave a null delegate to invoke.
			EventHandler handler = submitEvent;
			if (handler != null)
				handler (a, m);
		}
		
		event EventHandler abandonEvent;
		public event EventHandler Abandon 
		{
			add
            {
                EventHandler handler = abandonEvent;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler result = (EventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref abandonEvent, result, assumed);
                }
                while (handler != assumed);
			}
			remove
            {
                EventHandler handler = abandonEvent;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler result = (EventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref abandonEvent, result, assumed);
                }
                while (handler != assumed);
			}
		}
		
		protected virtual void OnAbandon(EventArgs a, Products.Form.Measurement m)
		{
			EventHandler handler = abandonEvent;
			if (handler != null)
				handler (a, m);
        }
        
		event EventHandler failureEvent;
		public event EventHandler Failure 
		{
			add
            {
                EventHandler handler = failureEvent;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler result = (EventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref failureEvent, result, assumed);
                }
                while (handler != assumed);
			}
			remove
            {
                EventHandler handler = failureEvent;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler result = (EventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref failureEvent, result, assumed);
                }
                while (handler != assumed);
			}
		}
		
		protected virtual void OnFailure(EventArgs a, Products.Form.Measurement m)
		{
			EventHandler handler = failureEvent;
			if (handler != null)
				handler (a, m);
		}

		public class Event : DAx.Event
		{
			/// <summary>
			/// Name is the form event type's name; the one-argument overload passes Hidden as the
			/// Events.DAx type.
			/// </summary>
			public Event(EventType type, DAx.EventType DAxType) : base(DAxType)
			{
				this.Name = type.ToString();
			}

			public Event(EventType type) : this(type, DAx.EventType.Hidden)
			{

			}

			public String Name { get; set; }
		}
		
		public class EventArgs : DAx.EventArgs
		{
			
			public EventType EventType;
			
			/// <summary>
			/// The base always gets Hidden, and EventType comes only from the explicit argument, so
			/// overloads without one report Submit whatever Event they wrap.
			/// </summary>
			public EventArgs(EventType type, Event e, Dictionary<string, string> details) : base(DAx.EventType.Hidden, e, details)
			{
				this.EventType = type;
			}
			
			public EventArgs(Event e, Dictionary<string, string> details) : this(EventType.Submit, e, details)
			{

			}
			
			public EventArgs(Event e) : this(e, new Dictionary<string, string>())
			{

			}
			
			public EventArgs(EventType t) : this(t, new Event(t), new Dictionary<string, string>())
			{

			}
		}
		
		/// <summary>
		/// Deriving from Form lets the dispatcher raise Form's protected events.
		/// </summary>
		public class Dispatcher : Form, IDispatcher
		{
			public Dispatcher()
			{
				
			}
			
			public void notify(EventArgs a, Products.Form.Measurement m)
			{
				base.notify (a, m);
				switch (a.EventType)
				{
				case EventType.Submit: OnSubmit(a, m); break;
				case EventType.Abandon: OnAbandon(a, m); break;
				case EventType.Failure: OnFailure(a, m); break;
				}
				base.notify (a, m);
			}
			
			public void notify(EventType type)
			{
				this.notify (type, new Dictionary<string, string> ());
			}
			
			public void notify(EventType type, Dictionary<string, string> details)
			{
				// Subscribers run before the measurement is enqueued, so labels they set on m are
				// on the object that is queued.
				EventArgs args = new EventArgs (type, new Event (type), details);
				Products.Form.Measurement m = new Products.Form.Measurement (args);
				this.notify (args, m);
				jalvoLio.DAx.Queue.Enqueue(m);
			}
			
			
		}
		
	}
}
