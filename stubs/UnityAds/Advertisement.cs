// Stand-in for Unity Ads (UnityEngine.Advertisements): initialises, but no ad is ever ready; showing one fails.
using System;
using PluginSupport;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode) => isInitialized = true;

        public static bool IsReady(string placementId) => false;

        public static void Show(string placementId, ShowOptions showOptions) =>
            PluginLoop.Later(() => showOptions?.resultCallback?.Invoke(ShowResult.Failed));
    }
}
