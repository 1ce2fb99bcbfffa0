using System;
using System.Collections.Generic;

namespace jalvoLio
{
	/// <summary>
	/// The IMeasurement interface is the building block of sending data to jalvoLio servers. All Measurements 
	/// implement this interface in order to use the framework requests and listeners.
	/// </summary>
	public interface IMeasurement
	{
		/// <summary>
		/// Raised around packaging; listeners can add labels before Package builds the request
		/// string.
		/// </summary>
		event EventHandler Pack;

		/// <summary>
		/// Method to set a measurement label without suroggating.
		/// </summary>
		/// <param name="name">The name of the label.</param>
		/// <param name="value">The value to set for the label.</param>
		/// <param name="aggregate">Whether or not to aggregate values with this trackingItem</param>
		void SetLabel( string name, string value, bool aggregate );

		/// <summary>
		/// Method to set a measurement label without surrogating or aggregating.
		/// </summary>
		/// <param name="name">The name of the label.</param>
		/// <param name="value">The value to set for the label.</param>
		void SetLabel( string name, string value );

		/// <summary>
		/// Retrieves a label based in the label name
		/// </summary>
		/// <param name="name">The name of the label to retrieve</param>
		/// <returns>The value set to the label with the mentioned name.</returns>
		List<ILabel> GetLabel( string name );

		/// <summary>
		/// Method to tell whether a specific label exists for this measurement
		/// </summary>
		/// <param name="name">The name of the label.</param>
		/// <returns>True if the label exists.</returns>
		bool HasLabel( string name );

		/// <summary>
		/// Package is used by the Dispatchers to build the analytics request.
		/// </summary>
		/// <returns>The package to add to the analytics request.</returns>
		String Package();
	}
}
