/*
 * Hands out ad clients for banners and interstitials. Both static methods return the Android
 * implementations, built with the given listener.
 */
using GoogleMobileAds.Android;
using GoogleMobileAds.Common;

namespace GoogleMobileAds
{
	// Creates platform specific google mobile ads clients.
	internal class GoogleMobileAdsClientFactory
	{
		/// <summary>
		/// Has an empty instance constructor; both factory methods are static, so no instance is
		/// needed to call them.
		/// </summary>
		public GoogleMobileAdsClientFactory()
		{
		}

		internal static IGoogleMobileAdsBannerClient GetGoogleMobileAdsBannerClient(
			IAdListener listener)
		{
			return new AndroidBannerClient(listener);
		}

		internal static IGoogleMobileAdsInterstitialClient GetGoogleMobileAdsInterstitialClient(
			IAdListener listener)
		{
			return new AndroidInterstitialClient(listener);
		}
	}
}
