// Stand-in for the Chartboost SDK (ChartboostSDK): the ad locations and impression errors the game names, and caching that never finds an ad.
using System;
using PluginSupport;

namespace ChartboostSDK
{
    // No ad is ever cached: a cache request fails on the next frame with NoAdFound.
    public static class Chartboost
    {
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        public static bool hasInterstitial(CBLocation location) => false;

        public static bool hasRewardedVideo(CBLocation location) => false;

        public static void cacheInterstitial(CBLocation location) =>
            PluginLoop.Later(() => didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound));

        public static void cacheRewardedVideo(CBLocation location) =>
            PluginLoop.Later(() => didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound));
    }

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
