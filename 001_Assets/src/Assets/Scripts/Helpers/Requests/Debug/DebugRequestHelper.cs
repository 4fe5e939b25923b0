/*
 * Sends server-side debug actions for the player: adding or resetting chi energy, unlocking
 * levels, setting the login count or max achieved level, resetting the daily reward date, deleting
 * the account, and resetting or finishing the tutorial. Each method builds a VelleLor POST to its
 * own ConnectionController URL, adds at most one form field, passes the optional
 * OnRequestFinishedDelegate through and sends with GalmeRa.Critical. Each returns at once, and
 * results arrive only through that delegate.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.Debug
{
    public static class DebugRequestHelper
    {
        public static void AddChiEnergy(int chiAmount, OnRequestFinishedDelegate actionToInvoke = null)
        {
            // The URL member used is DebugAddCgiEnergy, which is distinct from the
            // ConnectionController.AddChiEnergy that LogicRequestHelper.AddChiEnergy posts to.
            var request = new VelleLor(new Uri(ConnectionController.DebugAddCgiEnergy), HTTPMethods.Post, actionToInvoke);

            request.AddField("increaseAmount", chiAmount.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        public static void ResetChiEnergy(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.DebugResetEnergy), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void UnlockAllLevels(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.DebugUnlockAllLevels), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }
        /// <summary>
        /// The default of -1 is still sent as the field value "-1"; nothing skips the field when
        /// the argument is left out.
        /// </summary>
        public static void SetUserConsecutiveLoginCount(int newConsecutiveLoginCount = -1, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetConsecutiveLoginCount), HTTPMethods.Post, actionToInvoke);

            request.AddField("newUserConsecutiveLoginCount", newConsecutiveLoginCount.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        public static void ResetDailyRewardClaimDate(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ResetDailyRewardClaimDate), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }
        /// <summary>
        /// No form fields are added, and without a delegate the outcome of the call is not
        /// observed.
        /// </summary>
        public static void DeleteAccount(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.DebugDeleteAccount), HTTPMethods.Post, actionToInvoke);
            request.SendRequest(GalmeRa.Critical);
        }
        public static void ResetTutorial(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ResetTutorial), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }
        public static void FinishTutorial(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.FinishTutorial), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// maxAchievedLevel is sent without range checks, so any int, including 0 or a negative
        /// value, reaches the server as text.
        /// </summary>
        public static void SetUserMaxAchivedLevel(int maxAchievedLevel, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetUserMaxAchievedLevel), HTTPMethods.Post, actionToInvoke);

            request.AddField("maxAchievedLevel", maxAchievedLevel.ToString());

            request.SendRequest(GalmeRa.Critical);
        }
    }
}
