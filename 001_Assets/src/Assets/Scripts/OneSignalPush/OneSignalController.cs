/*
 * While enabled it listens to OneSignal's subscription changes; RegisterForPushNotifications sends
 * the id at once if the device is already subscribed, or else prompts the user and leaves the
 * sending to the observer. Both paths go through SendNotificationId, which skips an empty id, a
 * request already in flight, or an id that the stored flag marks as registered.
 */
using Assets.Scripts.Helpers.Requests.User;
using BestHTTP;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Assets.Scripts.OneSignalPush
{
    // Asks for push permission and, once OneSignal gives this device an id, gives the id to the server once.
    public class OneSignalController : MonoBehaviour
    {
        private const string NotificationRegisteredKey = "NotificationRegistered";

        /// <summary>
        /// Set while a request is pending, so the observer and RegisterForPushNotifications cannot
        /// both send at the same time.
        /// </summary>
        private bool _isSendingId;

        private void OnEnable()
        {
            OneSignal.subscriptionObserver += OneSignal_subscriptionObserver;
        }

        private void OnDisable()
        {
            OneSignal.subscriptionObserver -= OneSignal_subscriptionObserver;
        }

        public void RegisterForPushNotifications()
        {
            OSSubscriptionState subscription = OneSignal.GetPermissionSubscriptionState().subscriptionStatus;
            if (subscription.subscribed)
            {
                SendNotificationId(subscription.userId);
                return;
            }

            // The answer is only logged; a granted permission reaches the server through the
            // subscription observer.
            OneSignal.PromptForPushNotificationsWithUserResponse(accepted =>
            {
                Debug.Log("Push notifications accepted: " + accepted);
            });
        }

        private void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChanges)
        {
            if (stateChanges.to.subscribed)
                SendNotificationId(stateChanges.to.userId);
        }

        private void SendNotificationId(string notificationId)
        {
            if (string.IsNullOrEmpty(notificationId) || _isSendingId || ObscuredPrefs.GetBool(NotificationRegisteredKey, false))
                return;

            _isSendingId = true;
            UserRequestHelper.SetUserNotificationId(notificationId, OnSetUserNotificationIdFinished);
        }

        private void OnSetUserNotificationIdFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            _isSendingId = false;

            // Only a 200 sets the stored flag; any failure or missing response leaves it unset, so
            // a later subscription event or call can retry.
            if (response != null && response.StatusCode == 200)
                ObscuredPrefs.SetBool(NotificationRegisteredKey, true);
            else
                Debug.LogWarning("setUserNotificationId failed: " + (response == null ? "no response" : response.StatusCode.ToString()));
        }
    }
}
