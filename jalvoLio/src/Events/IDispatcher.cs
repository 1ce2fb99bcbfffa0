using System;
using static jalvoLio.Events.Metrics;

namespace jalvoLio.Events
{
	/// <summary>
	/// The Dispatcher interface defines methods for dealing with event/dispatcher subscription
	/// </summary>
	public interface IDispatcher
	{
		/// <summary>
		/// Raised before Dispatch, so handlers can still adjust the measurement.
		/// </summary>
		event Metrics.EventHandler BeforeDispatch;
		event Metrics.EventHandler Dispatch;

		/// <summary>
		/// Dispatchers call this with the event args and the measurement built from them.
		/// </summary>
		void notify(IEventArgs a, jalvoLio.IMeasurement m);
	}
}
