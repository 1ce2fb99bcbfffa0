using System;

namespace jalvoLio.Exceptions
{
    /// <summary>
    /// Utility class that contains Message String Constants
    /// </summary>
    public static class Messages
	{
		/// <summary>
		/// These are static fields, not constants, so any code can reassign them at runtime.
		/// </summary>
		public static string RetryFailed = "Clip playback retry failed";
		/// <summary>
		/// The state is appended after the trailing space by the caller.
		/// </summary>
		public static string AdError = "Ads raised an error, state: ";
	}

	/// <summary>
	/// NullPixelURLException is fired whenever a user tries to instantiate an empty PixelURL
	/// </summary>
	public class NullPixelURLException : ArgumentException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Message">Message to display when this exception is thrown.</param>
		public NullPixelURLException(string Message) 
				: base (String.IsNullOrEmpty(Message)
					? "jalvoLio DAx analytics PixelURL parameter may not be empty, please assign it in Expression Blend"
					: Message)
		{
		}	
	}
}
