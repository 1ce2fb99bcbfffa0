/*
 * Tracks the application lifecycle: on construction it writes launch bookkeeping (run count, last
 * run, crash detection) to persisted Store properties. It also hooks application exit and its
 * dispatcher's Dispatch event. Store's static results feed AppStartMeasurement's labels, and
 * Measurement adds language, version, usage time and screen size to each application event.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Reflection;

namespace jalvoLio.Products
{
	using jalvoLio.Labels;
	using Labels.Application;
	using Utils;

	public class Applications : Metrics
	{
		public Events.Applications.Dispatcher Dispatcher;

		public Applications ()
		{
			this.Dispatcher = new Events.Applications.Dispatcher ();
			this.Dispatcher.Dispatch += new Events.Metrics.EventHandler (this.Dispatcher_OnDispatch);

			ExitCodeCheck ();
			System.Windows.Application.Current.Exit += new System.EventHandler (Application_Exit);
		}

	    /// <summary>
	    /// Each start writes the same timestamp to lastRun and exitCode, and a clean exit
	    /// overwrites exitCode with "0". If both still match at the next start, the last run never
	    /// reached Exit, so that timestamp becomes CrashedSession. Runs starts at "0" on first
	    /// launch, otherwise goes up by one, and falls back to "0" if unparseable.
	    /// </summary>
	    void ExitCodeCheck ()
		{
			string lastRun = Store.LastRun.Value;
			string exitCode = Store.ExitCode.Value;

			string timestamp = Date.UnixTime ().ToString ();

			if (String.IsNullOrEmpty(Store.Runs.Value)) {
				Store.FirstRun = true;
				Store.Runs.Value = "0";
			} else if (lastRun == exitCode && !String.IsNullOrEmpty(exitCode)) {
				Store.Crashed = true;
				Store.CrashedSession = exitCode;
			}

			Store.LastRun.Value = timestamp;
			Store.ExitCode.Value = timestamp;

			// LastSession keeps the start time read before it was overwritten.
			Store.LastSession = lastRun;

			if (!Store.FirstRun) {
				try {
					Store.Runs.Value = (long.Parse (Store.Runs.Value) + 1L).ToString ();
				} catch (Exception) {
					Store.Runs.Value = "0";
				}
			}

			jalvoLio.Utils.Storage.save ();
		}

		void Application_Exit (object sender, EventArgs e)
		{
			Store.ExitCode.Value = "0";
			jalvoLio.Utils.Storage.save ();
		}

		/// <summary>
		/// Copies the ns_ap_event value into privileged c3; expects an Applications.Measurement
		/// that already has ns_ap_event.
		/// </summary>
		public void Dispatcher_OnDispatch (Events.Metrics.IEventArgs a, IMeasurement m)
		{
			jalvoLio.Products.Applications.Measurement measurement = m as jalvoLio.Products.Applications.Measurement;
			measurement.SetLabel(new jalvoLio.Labels.PrivilegedLabel("c3", m.GetLabel("ns_ap_event")[0].Value, false));
		}

		/*/
		 * Internal Classes
		/*/

		public class StoreProp
		{
			public readonly string Name;

			public StoreProp(string name)
			{
				this.Name = name;
			}

			public string Value {
				get { return Storage.get (this.Name) as string; }
				// Null or empty values are ignored, so a stored value can be changed but never
				// cleared through this property.
				set { if(!String.IsNullOrEmpty (value)) Storage.set (this.Name, value); }
			}
		}

		public static class Store
		{
			public static readonly StoreProp Runs = new StoreProp ("runs");
			public static readonly StoreProp LastRun = new StoreProp ("lastRun");
			public static readonly StoreProp ExitCode = new StoreProp ("exitCode");
			public static readonly StoreProp AppVersion = new StoreProp ("appVersion");
			public static readonly StoreProp LastTimeout = new StoreProp ("lastTimeout");
			public static string UpdatedVersion;
			public static string CrashedSession;
			public static string LastSession;
			public static bool Updated = false;
			public static bool Crashed = false;
			public static bool FirstRun = false;
		}

		public class Measurement : DAx.Measurement
		{
			public Measurement ()
				: base (new Events.DAx.EventArgs (new Events.DAx.Event (Events.DAx.EventType.View)))
			{
			}

			public Measurement (Events.Applications.EventArgs e)
				: this ()
			{
				foreach (var detail in e.Details) {
					SetLabel (detail.Key, detail.Value);
				}

				// A page name changes the shared pixel URL, which affects later measurements too.
				if (!String.IsNullOrEmpty(e.PageName)) {
					DAx.Meter.PixelURL = e.PageName;
				}

                SetLabel("c1", "19");
				SetLabel (new PrivilegedLabel ("ns_ap_lang", CultureInfo.CurrentCulture.Name, false));
				SetLabel (new PrivilegedLabel ("ns_ap_event", e.EventType.ToString (), false));
				if (e.EventType == Events.Applications.EventType.Hidden || e.EventType == Events.Applications.EventType.Custom)
                    SetLabel (new PrivilegedLabel ("ns_type", "hidden", false));

				// Creating VersionLabel compares the stored version with the running assembly's
				// and may set Store.Updated.
				SetLabel (new VersionLabel (System.Windows.Application.Current.GetType().Assembly));
				SetLabel (new PrivilegedUnixDateLabel ("ns_ap_as", DAx.Meter.Genesis, false));
				// Elapsed time since genesis in Date.UnixTime units: genesis 1000 and created 4500
				// give "3500".
				SetLabel (new PrivilegedLabel ("ns_ap_usage", (e.Created - DAx.Meter.genesis).ToString (), false));
				this.SetLabel(new PrivilegedLabel("c10", "winphone7", false));

				System.Windows.Interop.Content content = System.Windows.Application.Current.Host.Content;
				SetLabel(new PrivilegedLabel("ns_ap_res", content.ActualWidth + "x" + content.ActualHeight, false));
			}
		}

		public class AppStart : jalvoLio.Products.Applications.Measurement
		{
			/// <summary>
			/// Calls the parameterless base constructor, so only the view defaults are set and the
			/// argument is not read.
			/// </summary>
			public AppStart (Events.Applications.EventArgs a)
			{
			}
		}

		public class AppStartMeasurement : jalvoLio.Products.Applications.Measurement
		{
			public AppStartMeasurement (Events.Applications.EventArgs a)
				: base (a)
			{
				// base(a) has already run, so VersionLabel has set Store.Updated for this launch
				// before it is checked here.
				if (Store.Updated)
					SetLabel (new PrivilegedLabel ("ns_ap_updated", Store.UpdatedVersion, false));
				if (Store.Crashed)
					SetLabel (new PrivilegedLabel ("ns_ap_wex", Store.CrashedSession, false));

				SetLabel (new PrivilegedLabel ("ns_ap_lastrun", Store.LastSession, false));
				SetLabel (new PrivilegedLabel ("ns_ap_runs", Store.Runs.Value, false));
				SetLabel (new PrivilegedLabel ("ns_ap_event", a.EventType.ToString (), false));

				SetLabel (new PrivilegedLabel ("ns_ap_pfv", Environment.Version.ToString (), false));
			}
		}
	}
}
