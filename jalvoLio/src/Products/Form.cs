using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace jalvoLio.Products
{
	public class Form : Metrics
	{
		public jalvoLio.Events.Form.Dispatcher Dispatcher;

		/// <summary>
		/// Internal, so only code in this assembly can create a Form; each instance gets its own
		/// Form dispatcher.
		/// </summary>
		internal Form()
		{
			Dispatcher = new jalvoLio.Events.Form.Dispatcher();
		}

		#region Measurement
	    /// <summary>
	    /// Measurement specific to Form metrics.
	    /// </summary>
		public class Measurement : DAx.Measurement
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public Measurement()
					: base()
			{
			}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="e">The Form event args to create this measurement.</param>
			public Measurement(jalvoLio.Events.Form.EventArgs e)
					: base(e)
			{
				// Every measurement built from Form event args carries this label, so packaged
				// requests can be told apart as Form data. It uses the two-argument overload, so
				// the label is not aggregated.
				SetLabel("Form", "Labels");
			}
		}
		#endregion
	}
}
