// Stand-in for the Chartboost ad SDK the scripts call: not the real library.
namespace ChartboostSDK
{
	public enum CBLocation
	{
		Default
	}

	public static class Chartboost
	{
		// Number of showInterstitial calls; no ad is ever shown and no callback is made.
		public static int interstitialRequests;

		public static void showInterstitial(CBLocation location)
		{
			interstitialRequests++;
		}
	}
}
