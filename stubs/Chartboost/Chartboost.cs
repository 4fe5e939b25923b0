// Stand-in for the Chartboost SDK (ChartboostSDK): the ad locations and impression errors the game names; no ad is ever shown.
namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");
        public static readonly CBLocation GameScreen = new CBLocation("Game Screen");
        public static readonly CBLocation LevelStart = new CBLocation("Level Start");
        public static readonly CBLocation LevelComplete = new CBLocation("Level Complete");
        public static readonly CBLocation IAPStore = new CBLocation("IAP Store");

        private readonly string _name;

        private CBLocation(string name) => _name = name;

        public override string ToString() => _name;
    }

    public enum CBImpressionError
    {
        Internal,
        InternetUnavailable,
        NoAdFound
    }
}
