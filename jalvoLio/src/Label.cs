/*
 * A named value with an aggregate flag, which Measurement stores and renders into a query-string
 * fragment.
 */
using System;
using System.Collections.Generic;

namespace jalvoLio
{
	using System.Text;
	using Utils;

	public class Label : ILabel
	{
		public Label (string labelName, string labelValue, bool aggregate)
		{
			this.Name = labelName;
			this.Value = labelValue;
			this.Aggregate = aggregate;
		}

		public Label (string labelName, string labelValue) : this(labelName, labelValue, false)
		{}

		public Label () : this("", "")
		{}

		public String Name {
			get;
			set;
		}

		public virtual String Value {
			get;
			set;
		}

		public Boolean Aggregate {
			get;
			set;
		}

		/// <summary>
		/// Renders "&amp;name=" plus the encoded value, or an empty string when name or value is
		/// empty, so blank labels add nothing to a package.
		/// </summary>
		public String pack ()
		{
			if (this.Name != "" && this.Value != "")
				return "&" + this.Name + "=" + Utils.Encoding.Encode (this.Value);
			else
				return "";
		}

		public static List<ILabel> List = new List<ILabel>();
	}
}
