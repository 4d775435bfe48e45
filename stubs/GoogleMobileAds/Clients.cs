// Stand-in for the GoogleMobileAds plug-in: only the interfaces and the two Android clients that
// GoogleMobileAdsClientFactory names. There is no ad network here.
namespace GoogleMobileAds.Common
{
	public interface IAdListener { }
	public interface IGoogleMobileAdsBannerClient { }
	public interface IGoogleMobileAdsInterstitialClient { }
}

namespace GoogleMobileAds.Android
{
	using GoogleMobileAds.Common;

	public class AndroidBannerClient : IGoogleMobileAdsBannerClient
	{
		public AndroidBannerClient(IAdListener listener) { }
	}

	public class AndroidInterstitialClient : IGoogleMobileAdsInterstitialClient
	{
		public AndroidInterstitialClient(IAdListener listener) { }
	}
}
