using System;
using System.Collections.Generic;

namespace jalvoLio.Events
{
    public partial class Metrics
    {
        /// <summary>
        /// Generic interface for any event
        /// </summary>
        public interface IEvent
        {
            /// <summary>
            /// Event Type
            /// </summary>
            String Type { get; set; }
        }
        /// <summary>
        /// Interface for event args
        /// </summary>
        public interface IEventArgs
        {
            /// <summary>
            /// Interface for any event
            /// </summary>
            IEvent Event { get; set; }
            /// <summary>
            /// Unix timestamp when the event was created
            /// </summary>
            long Created { get; set; }
            /// <summary>
            /// Set to false for the event to be canceled
            /// </summary>
            bool Cancel { get; set; }
            /// <summary>
            /// Additional details for the event
            /// </summary>
            Dictionary<String, String> Details { get; set; }
            /// <summary>
            /// Marks the event as cancelled by setting Cancel to false.
            /// </summary>
            void CancelEvent();
        }
    }
}
