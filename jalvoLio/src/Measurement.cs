/*
 * Keeps a measurement's labels, one per name, and renders the non-aggregate ones into a
 * query-string package. SetLabel replaces by removing and then appending, and only a privileged
 * call removes a privileged label. As a result, plain values set through SetLabel never overwrite
 * privileged ones. Package lets Pack subscribers append to the same StringBuilder before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalvoLio
{
	public class Measurement : IMeasurement
	{
		/*/
		 * Properties
		/*/

		protected List<ILabel> Labels { get; set; }

		/*/
		 * Events
		/*/

		event EventHandler packBuilderTrigger;
		public event EventHandler Pack {
			add {
				EventHandler handler = packBuilderTrigger;
				EventHandler assumed;

				do {
					assumed = handler;
					EventHandler result = (EventHandler)Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref packBuilderTrigger, result, assumed);
				} while (handler != assumed);
			}
			remove {
				EventHandler handler = packBuilderTrigger;
				EventHandler assumed;

				do {
					assumed = handler;
					EventHandler result = (EventHandler)Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref packBuilderTrigger, result, assumed);
				} while (handler != assumed);
			}
		}

		/// <summary>
		/// Subscribers receive the builder as sender and can append extra fragments after the
		/// labels.
		/// </summary>
		protected virtual void OnPack(StringBuilder builder)
		{
			EventHandler handler = packBuilderTrigger;
			if (handler != null)
				handler(builder, new System.EventArgs());
		}

		/*/
		 * Constructor
		/*/

		public Measurement ()
		{
			this.Labels = new List<ILabel> ();
		}

		public Measurement (Events.Metrics.IEventArgs e) : this()
		{
			foreach (var detail in e.Details) {
				SetLabel (detail.Key, detail.Value);
			}
		}

		public Measurement (Dictionary<string, string> list) : this()
		{
			foreach (var l in list) {
				SetLabel (l.Key, l.Value);
			}
		}

		/*/
		 * Private Methods
		/*/

		protected List<ILabel> retrieveLabel (string name)
		{
			var labels = from l in this.Labels where l.Name == name select l;
			return labels.ToList ();
		}

		protected bool compareLabel (string name, string value)
		{
			var labels = retrieveLabel(name);
			// Only the first label with that name is compared; no match gives false.
			return (labels.Count () > 0 && labels.First().Value == value);
		}

		protected bool compareLabel (string name, long value)
		{
			return compareLabel (name, value.ToString ());
		}

		/// <summary>
		/// Adds only when no label of that name remains, which keeps names unique, so a label that
		/// removeLabel kept stays in place.
		/// </summary>
		protected void appendLabel (ILabel label)
		{
		    var existingLabels = from l in this.Labels where l.Name == label.Name select l;
			if (existingLabels.Count () == 0) {
				this.Labels.Add (label);
			}
		}

		protected void appendLabel (string name, string value, bool aggregate, bool jalvoLioPrivilege)
		{
			if (jalvoLioPrivilege)
				appendLabel(new jalvoLio.Labels.PrivilegedLabel(name, value, aggregate));
			else
				appendLabel(new Label(name, value, aggregate));
		}

		/// <summary>
		/// Without privilege only plain labels go: SetLabel("ns_ts", "x") on a measurement with a
		/// privileged ns_ts removes nothing, and appendLabel then skips the new value.
		/// </summary>
		protected void removeLabel(string name, bool jalvoLioPrivilege)
		{
		    var existingLabels = from l in this.Labels where l.Name == name select l;
			long len = existingLabels.Count ();
			// Labels added through appendLabel have unique names, so this query yields zero or one
			// label for them.
			for (int i = 0; i < len; ++i) {
				if (!(existingLabels.ElementAt (i) is jalvoLio.Labels.PrivilegedLabel) || jalvoLioPrivilege)
					this.Labels.Remove (existingLabels.ElementAt (i));
			}
		}

		/*/
		 * Public Methods :
		 * 	SetLabel, RetrieveLabel, HasLabel.
		/*/

		internal void SetLabel(string name, string value, bool aggregate, bool jalvoLioPrivilege)
		{
			this.removeLabel (name, jalvoLioPrivilege);
			this.appendLabel (name, value, aggregate, jalvoLioPrivilege);
		}

		public void SetLabel(ILabel label)
		{
			// A PrivilegedLabel counts as privileged, so it replaces any label of its name,
			// privileged or not.
			this.removeLabel (label.Name, label is jalvoLio.Labels.PrivilegedLabel);
			this.appendLabel (label);
		}

		public void SetLabel(string name, string value, bool aggregate)
		{
			this.removeLabel (name, false);
			this.appendLabel (name, value, aggregate, false);
		}

		public void SetLabel(string name, string value)
		{
			this.SetLabel (name, value, false);
		}

		public List<ILabel> GetLabel(string name)
		{
			return this.retrieveLabel(name);
		}

		public bool HasLabel(string name)
		{
			int count = (from l in this.Labels where l.Name == name select l).Count ();
			return (count > 0);
		}

		/*/
		 * Virtual Methods : Packs the entities into key/value pairs.
		/*/

		public virtual string Package ()
		{
			StringBuilder builder = new StringBuilder ();

			foreach (ILabel label in this.Labels) {
				if(!label.Aggregate)
					builder.Append (label.pack ());
			}

			this.OnPack (builder);
			return builder.ToString ();
		}
	}
}
