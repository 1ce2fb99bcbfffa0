/*
 * A measurement whose package is a prebuilt URL, returned unchanged without labels or Pack
 * handlers.
 */
namespace jalvoLio
{
	public class RehydratedMeasurement : Measurement
	{
		public string DryUrl;

		public RehydratedMeasurement (string url)
		{
			this.DryUrl = url;
		}

		public override string Package()
		{
			return this.DryUrl;
		}
	}
}
