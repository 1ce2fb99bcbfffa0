/*
 * Labels whose value changes are written back to a StoreProp; VersionLabel uses this to persist
 * the app version and to flag an update in Applications.Store when it changes.
 */
using System;

namespace jalvoLio.Products.Labels.Application
{
	using jalvoLio.Labels;
	using jalvoLio.Utils;

	internal class StoredPrivilegedLabel : PrivilegedLabel
	{
		public readonly Applications.StoreProp Store;

		/// <summary>
		/// The base starts from the stored value, then the hiding setter assigns the new one and
		/// writes the store only if it differs.
		/// </summary>
		public StoredPrivilegedLabel (string name, string value, Applications.StoreProp store) : base (name, store.Value, false)
		{
			this.Store = store;
			this.Name = name;
			this.Value = value;
		}

		new public string Value {
			get { return base.Value; }
			internal set {
				string previous = base.Value;
				base.Value = value;
				if(base.Value != previous) this.Store.Value = base.Value;
			}
		}
	}

	internal class VersionLabel : StoredPrivilegedLabel
	{
		public VersionLabel(string value) : base("ns_ap_ver", Applications.Store.AppVersion.Value, Applications.Store.AppVersion) { this.Value = value; }

		public VersionLabel (System.Reflection.Assembly assembly) : base("ns_ap_ver", Applications.Store.AppVersion.Value, Applications.Store.AppVersion)
		{
			System.Reflection.AssemblyName name = new System.Reflection.AssemblyName (assembly.FullName);
			this.Value = name.Version.ToString ();
		}


		new public string Value {
			get { return base.Value; }
			set {
				string previous = base.Value; 
				base.Value = value;

				if (base.Value != previous && !String.IsNullOrEmpty(previous))
				{
					Applications.Store.Updated = true;
					Applications.Store.UpdatedVersion = previous;
				}
			}
		}
		
	}

}
