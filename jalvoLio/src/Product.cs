using System;
using System.Collections.Generic;
using jalvoLio.Events;
using System.Net;
using System.ComponentModel;
using jalvoLio.Products;
using jalvoLio.Utils;

namespace jalvoLio
{
    /// <summary>
    /// Base Product
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public Product(DAx parent)
        {
            Parent = parent;
        }
        /// <summary>
        /// Defaults to the shared meter instance as the parent.
        /// </summary>
        public Product() : this(DAx.Meter) { }
        /// <summary>
        /// Sets the parent object
        /// </summary>
        public DAx Parent { get; set; }
        /// <summary>
        /// Sets the dispatcher object for the product
        /// </summary>
        public virtual IDispatcher Dispatcher { get; set; }
    }
    /// <summary>
    /// Namespace for Metric Products
    /// </summary>
    public class Metrics : Product
    {
        public Metrics() { }
        /// <summary>
        /// Interface for a Request Object
        /// </summary>
        public interface IRequest
        {
            /// <summary>
            /// Gets / sets the measurement object to be dispatched
            /// </summary>
            IMeasurement Measurement { get; set; }
            /// <summary>
            /// Processes the request
            /// </summary>
            Uri Process(String basePixelURL);
            Uri Process();
            /// <summary>
            /// Dispatches a request
            /// </summary>
            void Send();
        }
        /// <summary>
        /// Request Object
        /// </summary>
        public class Request : IRequest
        {
            /// <summary>
            /// Measurement object
            /// </summary>
            private IMeasurement measurement;
            /// <summary>
            /// Web Client Object
            /// </summary>
            WebClient WebClient = new WebClient();
            /// <summary>
            /// Contructor
            /// </summary>
            /// <param name="m"></param>
            public Request(IMeasurement m) {
                this.Measurement = m;
            }

            DownloadStringCompletedEventHandler handler;
            /// <summary>
            /// Gets / sets the measurement objectC
            /// </summary>
            public IMeasurement Measurement
            {
                get
                {
                    return measurement;
                }

                set
                {
                    measurement = value;
                }
            }
            /// <summary>
            /// Processes a Request
            /// </summary>
            /// <returns></returns>
            public virtual Uri Process(String basePixelURL)
            {
                // The measurement's packaged query is appended directly, so the base URL must
                // already end where parameters begin.
                String URL = basePixelURL + this.Measurement.Package();
                // Truncated to at most 2048 characters; the cut may split an escaped sequence or
                // parameter.
                if(URL.Length > 2048){
                    URL = URL.Remove(2048);
                }
                return new Uri(URL);
            }
            public virtual Uri Process(){
                return Process(DAx.Meter.PixelURL );
            }
            /// <summary>
            /// Dispatches a request
            /// </summary>
            public virtual void Send()
            {
                // Skips network calls inside the designer.
                if (!DesignerProperties.IsInDesignTool)
                {
                    // Any failure building the URI or starting the request is silently dropped and
                    // the measurement is lost.
                    try
                    {
                        handler = new DownloadStringCompletedEventHandler(WebClient_DownloadStringCompleted);
                        WebClient.DownloadStringCompleted += handler;
                        WebClient.DownloadStringAsync(Process());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            /// <summary>
            /// Webclient callback
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public virtual void WebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
            {
                // Response content is discarded; the request serves only as a pixel hit.
                WebClient.DownloadStringCompleted -= new System.Net.DownloadStringCompletedEventHandler(WebClient_DownloadStringCompleted);
            }

        }
    }
}
