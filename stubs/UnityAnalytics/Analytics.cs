// Stand-in for Unity Analytics (UnityEngine.Analytics): every event is recorded in Analytics.Recorded and answers Ok.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public enum Gender
    {
        Male,
        Female,
        Unknown
    }

    public enum AuthorizationNetwork
    {
        None,
        Internal,
        Facebook
    }

    public static class Analytics
    {
        public static readonly List<string> Recorded = new List<string>();

        /// <summary>
        /// Nothing is sent and no limit is checked, so a CustomEvent with many or large parameters
        /// still gives Ok here, where Unity can return TooManyItems or SizeLimitReached.
        /// </summary>
        internal static AnalyticsResult Record(string call, IDictionary<string, object> eventData = null)
        {
            Recorded.Add(eventData == null ? call : call + " " + JsonConvert.SerializeObject(eventData));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Record("CustomEvent " + customEventName, eventData);

        public static AnalyticsResult SetUserId(string userId) => Record("SetUserId " + userId);

        public static AnalyticsResult SetUserGender(Gender gender) => Record("SetUserGender " + gender);

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency) =>
            Record($"Transaction {productId} {amount} {currency}");
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult UserSignup(AuthorizationNetwork authorizationNetwork, IDictionary<string, object> eventData = null) =>
            Analytics.Record("UserSignup " + authorizationNetwork, eventData);

        public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Analytics.Record("TutorialStart " + tutorialId, eventData);

        public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Analytics.Record($"TutorialStep {stepIndex} {tutorialId}", eventData);

        public static AnalyticsResult TutorialComplete(string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Analytics.Record("TutorialComplete " + tutorialId, eventData);

        public static AnalyticsResult LevelStart(int levelIndex, IDictionary<string, object> eventData = null) =>
            Analytics.Record("LevelStart " + levelIndex, eventData);

        public static AnalyticsResult LevelComplete(int levelIndex, IDictionary<string, object> eventData = null) =>
            Analytics.Record("LevelComplete " + levelIndex, eventData);

        public static AnalyticsResult LevelQuit(int levelIndex, IDictionary<string, object> eventData = null) =>
            Analytics.Record("LevelQuit " + levelIndex, eventData);

        public static AnalyticsResult LevelFail(int levelIndex, IDictionary<string, object> eventData = null) =>
            Analytics.Record("LevelFail " + levelIndex, eventData);

        public static AnalyticsResult ScreenVisit(string screenName, IDictionary<string, object> eventData = null) =>
            Analytics.Record("ScreenVisit " + screenName, eventData);
    }
}
