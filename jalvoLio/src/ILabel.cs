using System;

namespace jalvoLio
{
	/// <summary>
	/// Interface for Analytics labels.
	/// </summary>
	public interface ILabel
	{
		/// <summary>
		/// The name of the label.
		/// </summary>
		String Name { set; get; }

		/// <summary>
		/// The value of the label.
		/// </summary>
		String Value { set; get; }

		/// <summary>
		/// Will be called to determine whether two labels are flagged for aggregation.
		/// </summary>
		bool Aggregate { get; set; }

		/// <summary>
		/// Returns this label formatted for transmission to jalvoLio.
		/// </summary>
		/// <returns>The formatted label.</returns>
		String pack();
	}
}
