/*
 * Sends achievement calls to the server. Three methods build a VelleLor POST for a
 * ConnectionController URL, attach form fields, hand the caller's OnRequestFinishedDelegate to it,
 * and call SendRequest(GalmeRa.Critical), so their results arrive through that delegate.
 * SetMultipleAchievementsProgress is instead a coroutine built on UnityWebRequest. The caller must
 * run it, for example with StartCoroutine, and it reports success plus earned chi energy through
 * an Action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Helpers.Requests.Achievement
{
    public static class AchievementRequestHelper
    {
        public static void ClaimAchievementReward(string achievementId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ClaimAchievementReward), HTTPMethods.Post, actionToInvoke);

            request.AddField("achievementId", achievementId);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void ResetAchievements(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ResetAchievements), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void SetAchievementProgress(string achievementId, int achievementProgress, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SetAchievementProgress), HTTPMethods.Post, actionToInvoke);

            request.AddField("achievementId", achievementId);
            request.AddField("achievementProgress", achievementProgress.ToString());
            
            request.SendRequest(GalmeRa.Critical);
        }

        public static IEnumerator SetMultipleAchievementsProgress(string achievementListJson, Action<bool, int> actionToInvoke = null)
        {
            WWWForm form = new WWWForm();

            // The user id is read from the shared PouSmash.Instance user data, so that data must
            // be loaded before the coroutine runs.
            form.AddField("userId", PouSmash.Instance.UserData.UserId);
            form.AddField("achievementList", achievementListJson);

            UnityWebRequest www = UnityWebRequest.Post(ConnectionController.SetMultipleAchievementsProgress, form);

            yield return www.SendWebRequest();

            int earnedChiEnergy = 0;
            // Success needs both no network error and status 200. Any other code, such as 500,
            // yields false with earnedChiEnergy left at 0.
            bool success = !www.isNetworkError && www.responseCode == 200;

            if (success)
            {
                // The response body is read as a UserCurrency, and only its chiEnergy is passed on
                // to the callback.
                var userCurrency = JsonConvert.DeserializeObject<DTOs.UserCurrency>(www.downloadHandler.text);
                earnedChiEnergy = userCurrency.chiEnergy;
            }

            actionToInvoke?.Invoke(success, earnedChiEnergy);
        }
    }
}
