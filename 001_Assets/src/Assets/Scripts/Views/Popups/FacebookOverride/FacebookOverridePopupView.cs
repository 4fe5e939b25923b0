/*
 * Handles the case where linking hit an existing Facebook account; the encouragement popup opens
 * it in that case. Opening hides the chi-energy indicator and store button, and closing shows them
 * again. Each button subscribes to its static completion event on PouSmash, starts the override
 * with the Facebook user id, and unsubscribes on the first callback. A failed override opens an
 * error popup and leaves this popup open. OverrideAccountToFacebook marks the user logged out,
 * closes the popup, then resets progress counters and reopens the loading scene.
 * OverrideFacebookToAccount stores the Facebook id as the platform user id and closes.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts.Achievements;
using Assets.Scripts.Common;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups.FacebookOverride
{
    public class FacebookOverridePopupView : PopupView
    {
        #region UI Fields
        public Button ButtonOverrideAccountToFacebook;
        public Button ButtonOverrideFacebookToAccount;
        #endregion

        #region BaseView
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            InitializeVariables();
        }

        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            _pouSmash.ChiEnergyController.SetVisibilityChiEnergyIndicator(true);
            _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(true);
        }
        #endregion

        #region PopupView Methods
        private void InitializeVariables()
        {
            _pouSmash.ChiEnergyController.SetVisibilityChiEnergyIndicator(false);
            _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(false);
        }


        public void OnOverrideAccountToFacebookButtonClicked()
        {
            // Subscribing before the request starts ensures its completion is caught; nothing
            // disables the button, so every click adds another request and subscription.
            PouSmash.OverrideAccountToFacebookCompleted += OnOverrideAccountToFacebookCompleted;
            _pouSmash.OverrideAccountToFacebook(_pouSmash.SocialController.FacebookUserID);
        }

        private void OnOverrideAccountToFacebookCompleted(bool isSuccess)
        {
            PouSmash.OverrideAccountToFacebookCompleted -= OnOverrideAccountToFacebookCompleted;
            
            if (isSuccess == false)
            {
                Nav.Popup.OpenPopup(new ErrorPopupParams(ScriptLocalization.Common_Facebook_OverrideFailed, ErrorCodes.GeneralProblem, null));
                return;
            }

            // The session is marked logged out before the reload below.
            PouSmash.IsUserLoggedIn = false;

            //Logout //Relogin
            Nav.Popup.Close(ContentType.FacebookOverridePopup);
            // The handler reacts only to this popup's content type and removes itself after the
            // first match.
            Nav.Popup.Closed += FacebookOverridePopup_OnClosed;

            Debug.LogError("FacebookOverridePopupView FacebookButtonClicked");
        }

        private void FacebookOverridePopup_OnClosed(ContentType contentType)
        {
            if (contentType == ContentType.FacebookOverridePopup)
            {
                Debug.LogError("FacebookOverridePopupView OnClosed");

                Nav.Popup.Closed -= FacebookOverridePopup_OnClosed;
                // After DoAfterGivenTime's delay of 1, achievements, level start counts and spell
                // usage counts are cleared before the loading scene opens.
                MELRETRACoroutineController.DoAfterGivenTime(1, () =>
                {
                    AchievementController.Intance.ResetAchievements();
                    _pouSmash.UserData.ResetSameLevelStartAmount();
                    _pouSmash.UserData.ResetTotalLevelStartAmount();
                    _pouSmash.UserData.ResetSpellsUsageAmounts();
                    _pouSmash.PurchaseController.ResetSpellUsageAmounts();
                    _pouSmash.PurchaseController.ResetDestinationSpellUseAmount();
                    LoadingController.Instance.OpenLoadingScene();
                });
            }
        }

        public void OnOverrideFacebookToAccountButtonClicked()
        {
            PouSmash.OverrideFacebookToAccountCompleted += OnOverrideFacebookToAccountCompleted;
            _pouSmash.OverrideFacebookToAccount(_pouSmash.SocialController.FacebookUserID);
        }

        private void OnOverrideFacebookToAccountCompleted(bool isSuccess)
        {
            PouSmash.OverrideFacebookToAccountCompleted -= OnOverrideFacebookToAccountCompleted;
            
            if (isSuccess == false)
            {
                Nav.Popup.OpenPopup(new ErrorPopupParams(ScriptLocalization.Common_Facebook_OverrideFailed, ErrorCodes.GeneralProblem, null));
                return;
            }

            // The Facebook id becomes this account's platform user id; unlike the other override,
            // no logout or reload follows.
            _pouSmash.UserData.PlatformUserId = _pouSmash.SocialController.FacebookUserID;
            Nav.Popup.Close(ContentType.FacebookOverridePopup);
        }
        #endregion
    }

}
