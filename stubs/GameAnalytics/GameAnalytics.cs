// Stand-in for GameAnalytics (GameAnalyticsSDK): events are recorded in GameAnalytics.Recorded.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

    public enum GAResourceFlowType
    {
        Undefined,
        Source,
        Sink
    }

    public class Settings
    {
        public List<string> ResourceCurrencies = new List<string>();
        public List<string> ResourceItemTypes = new List<string>();
    }

    public static class GameAnalytics
    {
        public static readonly List<string> Recorded = new List<string>();

        public static Settings SettingsGA { get; } = new Settings();

        public static void Initialize() =>
            Recorded.Add($"Initialize currencies [{string.Join(", ", SettingsGA.ResourceCurrencies)}] items [{string.Join(", ", SettingsGA.ResourceItemTypes)}]");

        public static void SetCustomId(string customId) => Recorded.Add("SetCustomId " + customId);

        public static void SetFacebookId(string facebookId) => Recorded.Add("SetFacebookId " + facebookId);

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02) =>
            Recorded.Add($"NewProgressionEvent {progressionStatus} {progression01} {progression02}");

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score) =>
            Recorded.Add($"NewProgressionEvent {progressionStatus} {progression01} {progression02} {score}");

        /// <summary>
        /// Every event is recorded as given. The SDK instead discards a resource event whose
        /// currency or item type isn't listed in its settings.
        /// </summary>
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Recorded.Add($"NewResourceEvent {flowType} {currency} {amount} {itemType} {itemId}");

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) =>
            Recorded.Add($"NewBusinessEvent {currency} {amount} {itemType} {itemId} {cartType}");
    }
}
