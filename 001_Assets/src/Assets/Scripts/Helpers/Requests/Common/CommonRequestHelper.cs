/*
 * Asks the server for client config data with a VelleLor POST that has no fields, sent at
 * GalmeRa.Critical; the reply goes to the optional delegate.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.Common
{
    public static class CommonRequestHelper
    {
        public static void GetClientConfigData(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.GetClientConfigData), HTTPMethods.Post, actionToInvoke);
            request.SendRequest(GalmeRa.Critical);
        }
    }
}
