using jalvoLio.Events;
namespace jalvoLio
{
	/// <summary>
	/// Interface for Analytics products.
	/// </summary>
	public interface IProduct
	{
		/// <summary>
		/// The Metrics object to which this product belongs.
		/// </summary>
		DAx Parent {set; get;}

		/// <summary>
		/// The dispatcher object to which this product belongs.
		/// </summary>
		IDispatcher Dispatcher { set; get; }
	}
}
