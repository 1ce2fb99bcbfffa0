using System;
using jalvoLio.Exceptions;

namespace jalvoLio.Utils
{
	/// <summary>
	/// The IStorage interface handles long and short term storage of query requests. Requests are
	/// stored in local storage before transmitting, and afterward storage records are cleared.
	/// In the event a storage record cannot be cleared, the request will be sent in subsequent
	/// requests until the storage record is cleared.
	/// </summary>
	public interface IStorage
	{
		/// <summary>
		/// Indicates whether the storage contains a specific key.
		/// </summary>
		/// <param name="key">The key to look for.</param>
		/// <returns>True if the key is present in storage.</returns>
		bool has(String key);

		/// <summary>
		/// Retrieve the value of the request specified.
		/// </summary>
		/// <param name="key">The name of the query string param to store.</param>
		/// <returns>The value of query string specified.</returns>
		object get(String key);

		/// <summary>
		/// Adds a value to storage with the specified query string name.
		/// </summary>
		/// <param name="key">The name of the query string param to store.</param>
		/// <param name="value">The value of the query string param to store.</param>
		void set(String key, Object value);

	}
}
