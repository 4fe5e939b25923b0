/*
 * Sends account-link calls involving Facebook. Each of the three methods posts only platformUserId
 * to its own ConnectionController URL through a VelleLor request sent at GalmeRa.Critical, so they
 * differ solely in the endpoint. The URL alone decides which link or override happens, and results
 * come back through the optional delegate.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.Social
{
    public static class SocialRequestHelper
    {
        public static void ConvertAccountToFacebook(string platformUserId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ConvertAccountToFacebookUrl), HTTPMethods.Post, actionToInvoke);

            request.AddField("platformUserId", platformUserId);

            request.SendRequest(GalmeRa.Critical);
        }
        public static void OverrideAccountToFacebook(string platformUserId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.OverrideAccountToFacebookUrl), HTTPMethods.Post, actionToInvoke);

            request.AddField("platformUserId", platformUserId);

            request.SendRequest(GalmeRa.Critical);
        }
        public static void OverrideFacebookToAccount(string platformUserId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.OverrideFacebookToAccountUrl), HTTPMethods.Post, actionToInvoke);

            request.AddField("platformUserId", platformUserId);

            request.SendRequest(GalmeRa.Critical);
        }
    }
}
