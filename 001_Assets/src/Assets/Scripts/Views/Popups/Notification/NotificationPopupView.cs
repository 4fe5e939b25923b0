/*
 * Shows the popup that asks the player to allow push notifications. While it is open, the chi
 * energy indicator and store button are hidden, and OnClosed shows them again. Each opening stores
 * the current time under "NotificationShowDate" in ObscuredPrefs. Pressing allow sets
 * "NotificationAsked", closes the popup, and registers for push notifications only after the
 * navigator reports that this popup has closed. OneSignal subscription and permission states are
 * logged at error level when the popup opens and after registration.
 */
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups.Notification
{
    public class NotificationPopupView : PopupView
    {
        public Button ButtonAllowNotifications;
        public Button ButtonClose;
        
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            
            Debug.LogError("Subscription State: " + OneSignal.GetPermissionSubscriptionState().subscriptionStatus.subscribed);
            Debug.LogError("Permission State: " + OneSignal.GetPermissionSubscriptionState().permissionStatus.status);
            
            InitializeVariables();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            
            // Undoes the hiding done in InitializeVariables, whichever button closed the popup.
            _pouSmash.ChiEnergyController.SetVisibilityChiEnergyIndicator(true);
            _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(true);
        }

        private void InitializeVariables()
        {
            ButtonAllowNotifications.interactable = true;
            ButtonClose.interactable = true;
            
            //hide the chienergy indicator and store button
            _pouSmash.ChiEnergyController.SetVisibilityChiEnergyIndicator(false);
            _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(false);
            
            //set last date of the notification
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("NotificationShowDate", PousmashUtil.PouSmashDateTimeNow.ToString());
        }
        
        public void OnAllowNotificationsButtonClicked()
        {
            // Both buttons are locked so no second click can subscribe or close again while the
            // close is in progress.
            ButtonAllowNotifications.interactable = false;
            ButtonClose.interactable = false;
            
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("NotificationAsked", true);
            
            // The handler is attached before Close is called, so it also catches a close that is
            // reported at once.
            Nav.Popup.Closed += NotificationPopup_Closed;
            Nav.Popup.Close(ContentType.NotificationRequestPopup);
        }
        
        void NotificationPopup_Closed(ContentType contentType)
        {
            // Closes of other popups also raise Closed, so they are ignored and the handler stays
            // subscribed.
            if (contentType != ContentType.NotificationRequestPopup)
                return;
 
            Nav.Popup.Closed -= NotificationPopup_Closed;
            
            // Registration waits until this popup has fully closed.
            _pouSmash.OneSignalController.RegisterForPushNotifications();
            
            Debug.LogError("Subscription State: " + OneSignal.GetPermissionSubscriptionState().subscriptionStatus.subscribed);
            Debug.LogError("Permission State: " + OneSignal.GetPermissionSubscriptionState().permissionStatus.status);
        }
    }
}
