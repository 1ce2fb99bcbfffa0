/*
 * Central metrics entry point: a lazily created singleton whose static fields (visitor id, app
 * name, custom labels, pixel URL, c2 id) are shared by every instance and read by each new
 * Measurement. The notify overloads normalize the pixel URL through the PixelURL setter, then hand
 * events to the View dispatcher or to the Applications responder. Measurements go through the
 * static Queue one at a time, and each Request's completion handler dequeues it and sends the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;

namespace jalvoLio
{
	using Events;
	using Utils;
	using Labels;

	public class DAx : Metrics
	{
		public Events.DAx.Dispatcher Dispatcher;
		public Dictionary<string, IProduct> Responders;
		internal long genesis;
		static string visitorId;
		static string appName;
		static Dictionary<string, string> customLabels;
		static string pixelURL;
		private static string c2id;

		private static bool anonymous = false;

        /// <summary>
        /// Factory's static constructor builds the instance on first access; if that throws, the
        /// type initializer stays failed, every later access throws again and is caught here, so
        /// callers get null.
        /// </summary>
        public static DAx Meter
        {
            get
            {
                try
                {
                    return Factory.instance;
                }
                catch (Exception)
                {
                }
                return null;
            }
        }

		/// <summary>
		/// Sets genesis to the current Unix time and creates the Applications responder, which runs
		/// launch bookkeeping and hooks application exit. It then clears the shared custom labels
		/// and restores the stored pixel URL through the setter, so that URL is parsed again.
		/// </summary>
		public DAx()
		{
		    genesis = Date.UnixTime();
			this.Dispatcher = new Events.DAx.Dispatcher();
			this.Responders = new Dictionary<string, IProduct>();

			Products.Applications jalvoLioApplications = new Products.Applications ();
			this.Responders.Add ("Applications", jalvoLioApplications);

			DAx.customLabels = new Dictionary<string, string> ();
			this.PixelURL = Storage.get("PixelURL").ToString();
		}

		/*/
		 * Properties
		/*/

		public long Genesis { get { return genesis; } }
		internal void setGenesis(long newTime) { genesis = newTime; }

		public static string Version { get { return "4.12.0223"; } }

		public String VisitorId
		{
			get {
				// When no id is cached, the stored "vid" is returned without caching it; if none
				// is stored, assigning an empty string makes the setter generate and persist a new
				// GUID.
				if (String.IsNullOrEmpty (visitorId)) {
					string stored = Storage.get ("vid").ToString ();
					if (String.IsNullOrEmpty (stored)) {
						this.VisitorId = "";
					} else {
						return stored;
					}
				}

				return visitorId;
			}
			set {
				if (!String.IsNullOrEmpty (value))
					visitorId = value;
				else
					visitorId = Guid.NewGuid ().ToString ();

				Storage.set ("vid", visitorId);
			}
		}

		public string AppName
		{
		    get
		    {
                if (!String.IsNullOrEmpty(appName))
                    return appName;
                try
                {
                    appName = System.Windows.Application.Current.ToString();
                    return appName;
                }
                catch(Exception)
                {
                }
                return string.Empty;
            }
			set { appName = value; }
		}
		
		public Dictionary<string, string> CustomLabels
		{
			// Both accessors copy, so callers can't change the shared dictionary in place, and
			// setting replaces every custom label at once.
			get { if (customLabels != null) return customLabels.ToDictionary(v => v.Key.ToString(), v => v.Value.ToString()); else return new Dictionary<string, string>(); }
			set { DAx.customLabels = value.ToDictionary(v => v.Key.ToString(), v => v.Value.ToString()); }
		}

		public static bool Anonymous { get { return anonymous; } set { Storage.Enabled = !value; DAx.anonymous = value; } }

		public String PixelURL
		{
			get { return DAx.pixelURL; }
			set
			{
				// A query string becomes custom labels: "p?name=Home&x" sets CustomLabels to
				// {name: encoded Home} and leaves "p?x". Pairs with more than one '=' are dropped,
				// and labels are replaced only when a pair was found.
				if (value.Contains ('?') && !value.EndsWith ("?")) {

					Dictionary<string, string> queryLabels = new Dictionary<string, string>();
					string lonePathOrQueryValue = "";

					var customQuerystring = value.Substring (value.IndexOf ('?') + 1);
					var splitValues = customQuerystring.Split (new char[] { '&' });
					foreach (var keypair in splitValues) {
						var splitKeypair = keypair.Split (new char[] { '=' });

						if (splitKeypair.Length == 2) {
							queryLabels [splitKeypair [0]] = Utils.Encoding.Encode (splitKeypair [1]);
						} else if (splitKeypair.Length == 1) {
							lonePathOrQueryValue = Utils.Encoding.Encode (splitKeypair [0]);
						}
					}

					if (queryLabels.Count > 0)
						CustomLabels = queryLabels;

					//strip the querystring after applying labels
					value = value.Remove (value.IndexOf ('?') + 1);
					value = value + lonePathOrQueryValue;
				}

				if (!value.Contains("?") && !value.Contains("//")) {
					if (!String.IsNullOrEmpty (DAx.pixelURL) && DAx.pixelURL.Contains ("?")) {
						var index = DAx.pixelURL.IndexOf ('?') + 1;
						value = DAx.pixelURL.Remove (index) + Utils.Encoding.Encode (value);
					} else {
						value = value + "?";
					}
				}

				// An empty page slot gets the default "Application", so "p?" becomes
				// "p?Application".
				if (value.EndsWith ("?")) {
					value = value + "Application";
				}

				DAx.pixelURL = value;
				Utils.Storage.store ("PixelURL", value);
			}
		}

		public string CustomerC2
		{
			get
			{
				if (!String.IsNullOrEmpty(c2id))
					return c2id;
			    return string.Empty;
			}
			set
			{
				uint id;
				// Only text that parses as uint is taken; c2id keeps it as given while the URL
				// uses the parsed number, so "007" stores "007" but the c2 label gets 7. The URL's
				// empty page slot then becomes "Application".
				if(!String.IsNullOrEmpty(value) && uint.TryParse(value, out id))
				{
					c2id = value;
					this.PixelURL = String.Format ("http://b.metrics.example/p2?c2={0}", id);
				}
			}
		}

		/*/
		 * Notification Methods
		/*/

		public void notify(string pixelURL)
		{
			this.PixelURL = pixelURL;
			this.Dispatcher.notify (Events.DAx.EventType.View);
		}

		public void notify(Dictionary<string, string> labels)
		{
			// Without a stored pixel URL the event is dropped rather than dispatched.
			if (String.IsNullOrEmpty ((string)Storage.get ("PixelURL")))
				return;
			this.Dispatcher.notify (Events.DAx.EventType.View, labels);
		}
		public void notify(string pixelURL, Dictionary<string, string> labels)
		{
			this.PixelURL = pixelURL;
			this.Dispatcher.notify (Events.DAx.EventType.View, labels);
		}

		public void notify(Events.DAx.EventType type, Dictionary<string, string> details)
		{
			this.Dispatcher.notify (type, details);
		}

		public void notify(string pixelURL, Events.DAx.EventType type, Dictionary<string, string> details)
		{
			this.PixelURL = pixelURL;
			this.Dispatcher.notify (type, details);
		}

		public void notify(Events.Applications.EventType type, Dictionary<string, string> details)
		{
			IProduct app;
			// Application events go only to the "Applications" responder registered in the
			// constructor; nothing happens if it is missing or of another type.
			if (this.Responders.TryGetValue ("Applications", out app) && app is Products.Applications) {
				(app as Products.Applications).Dispatcher.notify (type, details);
			}
		}

		public void notify(Events.Form.EventType type, Dictionary<string, string> details)
		{
		}

		/*/
		 * Measurement Queue
		/*/

		public static class Queue
		{
			static List<Request> queue = new List<Request>();

            private static Request last;
            public static Request Last {
                get {
                    return last;
                }
            }

			static void Engage()
			{
				// Sending only when the new request is the sole entry keeps one request in flight;
				// later ones wait for Dequeue.
				if (queue.Count == 1)
					Process();
			}

			static Request Peek()
			{
				if (queue.Count > 0)
					return queue[0];

				return null;
			}

			public static void Enqueue(Request r)
			{
				queue.Add(r);
				Engage();
			}

			public static void Enqueue(IMeasurement m)
			{
				Enqueue(new Request(m));
			}

			/// <summary>
			/// Called from Request's completion handler: records the finished head as Last, removes
			/// it and sends the next head, if any.
			/// </summary>
			public static Request Dequeue()
			{
				if (queue.Count > 0)
				{
					last = queue[0];
					queue.RemoveAt(0);
					Process();
					return last;
				}

				return null;
			}

			public static void Process()
			{
				Request request = Peek();
				if (request != null)
					request.Send();
			}
		}
		
		/*/
		 * Measurement Request
		/*/

		public class Request : Metrics.Request
		{
			public Request(IMeasurement m) : base (m)
			{
				this.Measurement = m;
			}

			/// <summary>
			/// Base handling runs first, then Dequeue starts the next request; a failed request's
			/// packaged measurement is kept under "lastTimeout".
			/// </summary>
			public override void WebClient_DownloadStringCompleted (object sender, DownloadStringCompletedEventArgs e)
			{
				base.WebClient_DownloadStringCompleted (sender, e);
				Queue.Dequeue ();
				if (e.Error != null)
					Storage.store ("lastTimeout", this.Measurement.Package ());
			}
		}

		/*/
		 * Measurement
		/*/

		public class Measurement : jalvoLio.Measurement
		{
			/// <summary>
			/// Default labels are c1 "19", c4 app name when known, c12 visitor id, ns_type View and
			/// ns_ts now. Custom labels are plain, so they can replace c1 but not privileged
			/// labels: a custom "c12" is skipped by appendLabel.
			/// </summary>
			public Measurement()
			{
                SetLabel("c1", "19");
				if (!string.IsNullOrEmpty (jalvoLio.DAx.Meter.AppName))
					SetLabel (new PrivilegedLabel ("c4", DAx.Meter.AppName, false));

				SetLabel (new PrivilegedLabel ("c12", DAx.Meter.VisitorId, false));
				SetLabel (new PrivilegedLabel ("ns_type", Events.DAx.EventType.View.ToString(), false));
				SetLabel (new PrivilegedUnixDateLabel ("ns_ts", Date.UnixTime(), false));

				foreach (var pair in customLabels)
				{
					SetLabel(pair.Key, pair.Value);
				}
			}

			public Measurement(Events.Metrics.IEventArgs e) : this()
			{
                SetLabel(new PrivilegedLabel("ns_type", e.Event.Type, false));
                // ns_type is replaced with the event's type; when that equals the lowercased View
                // name, c1 becomes "2".
                if (e.Event.Type.Equals(Events.DAx.EventType.View.ToString().ToLower()))
				{
					this.SetLabel("c1", "2");
				}
				SetLabel (new PrivilegedUnixDateLabel ("ns_ts", e.Created, false));

				foreach (var detail in e.Details) {
					SetLabel (detail.Key, detail.Value);
				}
			}
		}

		private class Factory
		{
			internal static readonly DAx instance;

			static Factory()
			{
				instance = new DAx();
			}
		}
	}
}
