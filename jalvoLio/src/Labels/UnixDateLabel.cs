/*
 * Label whose value must be a 13-digit Unix time string.
 */
using System;
using System.Text.RegularExpressions;

namespace jalvoLio.Labels
{
	public class UnixDateLabel : Label
	{
		public UnixDateLabel (string name, object value, bool aggregate) : base (name, value.ToString (), aggregate)
		{
			this.Value = value.ToString ();
		}

		public UnixDateLabel (string name, DateTime value, bool aggregate) : this (name, Utils.Date.UnixTime (value), aggregate)
		{
		}

		public static string RegEx = "^\\d{13}$";
		
		/// <summary>
		/// As an override, this check also runs inside Label's constructor, so a value such as
		/// "123" is dropped and Value stays null.
		/// </summary>
		public override string Value {
			get { return base.Value; }
			set { if (Regex.IsMatch (value, UnixDateLabel.RegEx)) base.Value = value; }
		}
	}
}
