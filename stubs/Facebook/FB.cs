// Stand-in for the Facebook SDK (Facebook.Unity): login succeeds as the one local player of this machine, the
// Graph API answers that player's profile, sharing succeeds; app events, purchases and shares are recorded in FB.Recorded.
using System;
using System.Collections.Generic;
using PluginSupport;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class AppEventName
    {
        public const string CompletedRegistration = "fb_mobile_complete_registration";
        public const string AchievedLevel = "fb_mobile_level_achieved";
    }

    public static class AppEventParameterName
    {
        public const string RegistrationMethod = "fb_registration_method";
        public const string ContentType = "fb_content_type";
        public const string ContentID = "fb_content_id";
        public const string Level = "fb_level";
    }

    public static class FB
    {
        private class Result : ILoginResult, IGraphResult, IShareResult
        {
            public string Error => null;
            public bool Cancelled => false;
            public AccessToken AccessToken { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
            public string PostId { get; set; }
        }

        public static readonly List<string> Recorded = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(Action onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            // IsInitialized turns true at once, before onInitComplete runs, whereas the SDK sets
            // it only after initialization finishes. onHideUnity is never called.
            IsInitialized = true;
            PluginLoop.Later(() => onInitComplete?.Invoke());
        }

        public static void ActivateApp() => Recorded.Add("ActivateApp");

        /// <summary>
        /// The permissions are ignored and no dialog appears. Unlike the SDK's login, the result is
        /// never cancelled and never carries an error.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            PluginLoop.Later(() =>
            {
                AccessToken.CurrentAccessToken = new AccessToken { UserId = LocalPlayer.Id, TokenString = "local-" + LocalPlayer.Id };
                callback?.Invoke(new Result { AccessToken = AccessToken.CurrentAccessToken });
            });
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        // Every query is about the signed-in player: id, name and an undisclosed gender.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // The same answer comes whether or not a player is logged in, and for any query or
            // method.
            var result = new Result
            {
                ResultDictionary = new Dictionary<string, object> { { "id", LocalPlayer.Id }, { "name", LocalPlayer.Name }, { "gender", "" } }
            };
            PluginLoop.Later(() => callback?.Invoke(result));
        }

        public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            Recorded.Add($"ShareLink {contentURL} \"{contentTitle}\" \"{contentDescription}\" {photoURL}");
            var result = new Result { PostId = LocalPlayer.Id + "_" + Recorded.Count };
            PluginLoop.Later(() => callback?.Invoke(result));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) =>
            Recorded.Add($"LogAppEvent {logEvent} {valueToSum} {Format(parameters)}");

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) =>
            Recorded.Add($"LogPurchase {logPurchase} {currency} {Format(parameters)}");

        private static string Format(Dictionary<string, object> parameters) =>
            parameters == null ? "" : string.Join(", ", parameters);
    }
}
