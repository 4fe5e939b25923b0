/*
 * Sends a mail request to the server: SendMail puts the subject and body into a VelleLor POST and
 * sends it at GalmeRa.Critical, with any reply going to the optional delegate.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.Service
{
    public static class ServiceRequestHelper
    {
        public static void SendMail(string subject, string body, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.SendMailUrl), HTTPMethods.Post, actionToInvoke);

            request.AddField("subject", subject);
            request.AddField("body", body);

            request.SendRequest(GalmeRa.Critical);
        }
    }
}
