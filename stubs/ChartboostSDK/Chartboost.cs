// Stand-in for the Chartboost ad network SDK. There is no ad server here: nothing is ever cached,
// has... answers false and nothing is shown.
namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation MainMenu = new CBLocation("Main Menu");
		public static readonly CBLocation LevelComplete = new CBLocation("Level Complete");
		public static readonly CBLocation GameOver = new CBLocation("Game Over");

		readonly string name;
		CBLocation(string name) { this.name = name; }
		public override string ToString() { return name; }
	}

	public static class Chartboost
	{
		public static bool isShowing { get; private set; }

		// No ad server answers a cache request, so nothing is ever cached.
		public static void cacheMoreApps(CBLocation location) { }
		public static void cacheInterstitial(CBLocation location) { }
		public static bool hasMoreApps(CBLocation location) { return false; }
		public static bool hasInterstitial(CBLocation location) { return false; }
		public static void showMoreApps(CBLocation location) { isShowing = hasMoreApps(location); }
		public static void showInterstitial(CBLocation location) { isShowing = hasInterstitial(location); }
	}
}
