/*
 * Privileged label for Unix time text, taken from any value's text or from a DateTime.
 */
using System;
using System.Text.RegularExpressions;

namespace jalvoLio.Labels
{
	internal class PrivilegedUnixDateLabel : PrivilegedLabel
	{
		public PrivilegedUnixDateLabel (string name, object value, bool aggregate) : base (name, value.ToString (), aggregate)
		{
		}
		
		public PrivilegedUnixDateLabel (string name, DateTime value, bool aggregate) : this (name, Utils.Date.UnixTime (value), aggregate)
		{
		}
		
		new public string Value {
			get { return base.Value; }
			// Only a 13-digit string replaces the value here; others are ignored. Constructor
			// values go through Label's setter, so they are not checked.
			internal set { if (Regex.IsMatch (value, Labels.UnixDateLabel.RegEx)) base.Value = value; }
		}
	}
}
