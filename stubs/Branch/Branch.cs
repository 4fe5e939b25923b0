// Stand-in for Branch deep linking (IO.Branch): no link ever opened this install, so sessions carry no referral;
// links are made locally and shares succeed on their own channel; actions and shares are recorded in Branch.Recorded.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PluginSupport;

namespace IO.Branch
{
    public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);

    public delegate void BranchCallbackWithUrl(string url, string error);

    public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

    public class BranchContentMetadata
    {
        private readonly Dictionary<string, string> _custom = new Dictionary<string, string>();

        public void AddCustomMetadata(string key, string value) => _custom[key] = value;

        public Dictionary<string, string> GetCustomMetadata() => _custom;
    }

    public class BranchUniversalObject
    {
        public string canonicalIdentifier;
        public string title;
        public string contentDescription;
        public string imageUrl;
        public int contentIndexMode;
        public BranchContentMetadata metadata = new BranchContentMetadata();

        public string ToJsonString() => JsonConvert.SerializeObject(new
        {
            canonicalIdentifier, title, contentDescription, imageUrl, contentIndexMode, metadata = metadata.GetCustomMetadata()
        });
    }

    public class BranchLinkProperties
    {
        public string feature;
        public string channel;

        public string ToJsonString() => JsonConvert.SerializeObject(new { feature, channel });
    }

    public static class Branch
    {
        public static readonly List<string> Recorded = new List<string>();

        private static string Url(BranchUniversalObject universalObject, BranchLinkProperties linkProperties) =>
            $"https://pousmash.app.link/{Uri.EscapeDataString(universalObject.canonicalIdentifier ?? "")}" +
            $"?feature={Uri.EscapeDataString(linkProperties.feature ?? "")}&channel={Uri.EscapeDataString(linkProperties.channel ?? "")}";

        public static void initSession(BranchCallbackWithBranchUniversalObject callback)
        {
            var universalObject = new BranchUniversalObject();
            universalObject.metadata.AddCustomMetadata("+clicked_branch_link", "false");
            universalObject.metadata.AddCustomMetadata("+is_first_session", "false");
            PluginLoop.Later(() => callback(universalObject, new BranchLinkProperties(), null));
        }

        public static void setIdentity(string userId, BranchCallbackWithParams callback)
        {
            Recorded.Add("setIdentity " + userId);
            PluginLoop.Later(() => callback?.Invoke(new Dictionary<string, object> { { "identity", userId } }, null));
        }

        public static void userCompletedAction(string action, Dictionary<string, object> state) =>
            Recorded.Add($"userCompletedAction {action} {JsonConvert.SerializeObject(state)}");

        public static BranchUniversalObject getFirstReferringBranchUniversalObject() => new BranchUniversalObject();

        public static BranchLinkProperties getFirstReferringBranchLinkProperties() => new BranchLinkProperties();

        /// <summary>
        /// The Branch SDK gets the short link from Branch's servers. This stub makes no request: it
        /// builds a long link locally from the identifier, feature and channel.
        /// </summary>
        public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
        {
            string url = Url(universalObject, linkProperties);
            PluginLoop.Later(() => callback?.Invoke(url, null));
        }

        /// <summary>
        /// No share sheet opens, unlike in the SDK. The callback always reports success on the link
        /// properties' own channel, never a cancel or an error.
        /// </summary>
        public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string message, BranchCallbackWithParams callback)
        {
            string url = Url(universalObject, linkProperties);
            Recorded.Add($"shareLink {url} \"{message}\"");
            PluginLoop.Later(() => callback?.Invoke(new Dictionary<string, object> { { "sharedLink", url }, { "sharedChannel", linkProperties.channel } }, null));
        }
    }
}
