/*
 * Marks labels that Measurement lets only privileged calls remove or replace, and limits setting
 * their value to internal code when accessed through this type.
 */
using System;

namespace jalvoLio.Labels
{
	internal class PrivilegedLabel : jalvoLio.Label
	{
		public readonly Boolean Privileged;
		
		public PrivilegedLabel (string name, string value, bool aggregate) : base (name, value, aggregate)
		{
			this.Privileged = true;
		}
		
		new public String Value
		{
			get { return base.Value; }
			internal set { base.Value = value; }
		}
	}
}
