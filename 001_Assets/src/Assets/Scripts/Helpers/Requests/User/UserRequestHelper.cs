/*
 * Sends account and profile calls to the server: an existence check and registration by device id,
 * login, user name, notification id, tutorial step, referrer data, daily reward claims and the
 * last rewarded video time. Every method creates a VelleLor POST to a ConnectionController URL,
 * adds string form fields, passes the optional OnRequestFinishedDelegate through and calls
 * SendRequest(GalmeRa.Critical). The method therefore returns before the server replies, and
 * results reach the caller only through that delegate. Only LoginUser sends a userId field
 * explicitly.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.User
{
    public static class UserRequestHelper
    {
        public static void CheckUserExist(string deviceUniqueId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.CheckUserExist), HTTPMethods.Post, actionToInvoke);

            request.AddField("deviceUniqueId", deviceUniqueId);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void RegisterUser(string deviceUniqueId, PlatformTypes platformType, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.RegisterUser), HTTPMethods.Post, actionToInvoke);

            request.AddField("deviceUniqueId", deviceUniqueId);
            // PlatformTypes is sent as its integer value, so the numbering of that enum must match
            // the server's.
            request.AddField("platformType", ((int)platformType).ToString());
            request.SendRequest(GalmeRa.Critical);
        }
        /// <summary>
        /// Sends both the device id and a platformUserId and no platform type field, unlike
        /// RegisterUser.
        /// </summary>
        public static void RegisterUserWithFacebook(string deviceUniqueId, string platformUserId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.RegisterUserWithFacebook), HTTPMethods.Post, actionToInvoke);

            request.AddField("deviceUniqueId", deviceUniqueId);
            request.AddField("platformUserId", platformUserId);
            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// Sends both userId and deviceUniqueId; neither is checked for null or empty here.
        /// </summary>
        public static void LoginUser(string userId, string deviceUniqueId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.LoginUser), HTTPMethods.Post, actionToInvoke);

            request.AddField("userId", userId);
            request.AddField("deviceUniqueId", deviceUniqueId);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void UpdateUserName(string newUserName, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.UpdateUserName), HTTPMethods.Post, actionToInvoke);

            request.AddField("newUserName", newUserName);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void SetUserNotificationId(string userNotificationId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetUserNotificationId), HTTPMethods.Post, actionToInvoke);

            request.AddField("userNotificationId", userNotificationId);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void SetUserTutorialStep(int tutorialStep, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetUserTutorialStep), HTTPMethods.Post, actionToInvoke);

            request.AddField("tutorialStep", tutorialStep.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// Both referrer fields are always added, even when empty, in contrast to
        /// SetUserReferrerBranch.
        /// </summary>
        public static void SetUserReferrerAdjust(string refId, string subRefId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetUserReferrerAdjust), HTTPMethods.Post, actionToInvoke);

            request.AddField("refId", refId);
            request.AddField("subRefId", subRefId);

            request.SendRequest(GalmeRa.Critical);
        }
        /// <summary>
        /// Every parameter defaults to an empty string, and each field is added only when its value
        /// is non-null and non-empty. For example, passing only refChannel "share" sends a form
        /// with just refChannel, and passing nothing sends a request with no fields.
        /// </summary>
        public static void SetUserReferrerBranch(string refCampaign = "", string refChannel = "", string refFeature = "", string refUserId = "", OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetUserReferrerBranch), HTTPMethods.Post, actionToInvoke);

            if (!string.IsNullOrEmpty(refCampaign))
            {
	            request.AddField("refCampaign", refCampaign);
            }
            if (!string.IsNullOrEmpty(refChannel))
            {
            	request.AddField("refChannel", refChannel);
            }
            if (!string.IsNullOrEmpty(refFeature))
            {
	            request.AddField("refFeature", refFeature);
            }
            if (!string.IsNullOrEmpty(refUserId))
            {
	            request.AddField("refUserId", refUserId);
            }

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// No form fields are added; the endpoint alone selects the action.
        /// </summary>
        public static void ClaimDailyReward(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ClaimDailyReward), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void SetLastRewardedVideoWatchTime(DateTime lastRewardedVideoWatchTime, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetLastRewardedVideoWatchTime), HTTPMethods.Post, actionToInvoke);

            // Formatting with CultureInfo.InvariantCulture gives month/day/year and 24-hour time
            // regardless of device locale, so the server sees one fixed pattern. DateTime.Kind is
            // not sent, so the caller and server must agree on local versus UTC.
            request.AddField("lastRewardedVideoWatchTime", lastRewardedVideoWatchTime.ToString(System.Globalization.CultureInfo.InvariantCulture));

            request.SendRequest(GalmeRa.Critical);
        }
    }
}
