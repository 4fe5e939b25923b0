/*
 * Displays a Facebook-connect popup and links the current account to the Facebook login. Opening
 * writes the amount from FbLoginChiEnergyReward, hides the chi-energy indicator and store button,
 * and records the show time under "FBEncouragementShowDate"; closing shows both again. Clicking
 * connect logs in to Facebook first if needed, then calls ConvertAccountToFacebook and waits for
 * the static ConvertAccountToFacebookCompleted event. On success it stores the returned platform
 * user id, closes itself and opens the user-name popup once that close is reported. If the
 * Facebook account already exists it switches to the override popup; any other failure re-enables
 * the button.
 */
using I2.Loc;
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Assets.Scripts.Navigation.Models;
using UnityEngine.UI;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Common;

namespace Assets.Scripts.Views.Popups.FacebookEncouragement
{
    public class FacebookEncouragementPopupView : PopupView
    {
        #region UI Fields
        public Text TextChiAmount;
        public Button ButtonConnect;
        #endregion

        #region BaseView
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            // Precondition: the popup must be opened with FacebookEncouragementPopupParams,
            // because the `as` cast yields null for any other type and the next line would then
            // throw.
            FacebookEncouragementPopupParams facebookEncouragementPopupParams = navParams as FacebookEncouragementPopupParams;
            InitializeVariables(facebookEncouragementPopupParams.FbLoginChiEnergyReward);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            _pouSmash.ChiEnergyController.SetVisibilityChiEnergyIndicator(true);
            _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(true);
        }
        #endregion

        #region PopupView Methods
        private void InitializeVariables(int fbLoginChiEnergyReward)
        {
            TextChiAmount.text = $"x{fbLoginChiEnergyReward}";
            ButtonConnect.interactable = true;
            _pouSmash.ChiEnergyController.SetVisibilityChiEnergyIndicator(false);
            _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(false);
            // The timestamp is saved as a string from the default ToString of PouSmashDateTimeNow.
            ObscuredPrefs.SetString("FBEncouragementShowDate", PousmashUtil.PouSmashDateTimeNow.ToString());
        }

        public void OnConnectButtonClicked()
        {
            // Disabled to block repeat clicks that would start overlapping login or convert
            // requests; only the failure paths turn it back on.
            ButtonConnect.interactable = false;
            if (_pouSmash.SocialController.IsLoggedIn == false)
            {
                _pouSmash.SocialController.LoginWithFacebook(new Action<bool>((isSuccessful) =>
                {
                    // A failed login just restores the button so the player can retry, without
                    // subscribing to the convert event.
                    if (isSuccessful == false)
                    {
                        ButtonConnect.interactable = true;
                        return;
                    }

                    // Subscribed before the call so a completion raised during the call is still
                    // caught; the handler unsubscribes itself.
                    PouSmash.ConvertAccountToFacebookCompleted += ConvertAccountToFacebookCompleted;
                    _pouSmash.ConvertAccountToFacebook(PouSmash.Instance.SocialController.FacebookUserID);
                }));
            }
            else
            {
                PouSmash.ConvertAccountToFacebookCompleted += ConvertAccountToFacebookCompleted;
                _pouSmash.ConvertAccountToFacebook(PouSmash.Instance.SocialController.FacebookUserID);
            }

        }

        private void ConvertAccountToFacebookCompleted(bool isSuccess, bool alreadyHaveFBAccount, string platformUserId)
        {
            // Removed first so each subscription fires once, since the event is static and would
            // otherwise pile up handlers across clicks.
            PouSmash.ConvertAccountToFacebookCompleted -= ConvertAccountToFacebookCompleted;

            if (isSuccess == false)
            {
                if (alreadyHaveFBAccount)
                {
                    // CloseAndDo closes this popup before the override popup opens; the button is
                    // left disabled because this popup is going away.
                    Nav.Popup.CloseAndDo(() => { Nav.Popup.OpenPopup(ContentType.FacebookOverridePopup); });
                }
                else
                {
                    ButtonConnect.interactable = true;
                }
            }

            else
            {
                _pouSmash.UserData.PlatformUserId = platformUserId;
                // Subscribed before Close so this popup's close notification is received; the
                // handler then opens the user-name popup.
                Nav.Popup.Closed += FacebookEncouragementPopup_Closed;
                Nav.Popup.Close(ContentType.FacebookEncouragementPopup);
            }
        }

        private void FacebookEncouragementPopup_Closed(ContentType contentType)
        {
            // Closed is raised for any popup, so the handler ignores other content types and stays
            // subscribed until this popup's close arrives.
            if (contentType == ContentType.FacebookEncouragementPopup)
            {
                Nav.Popup.Closed -= FacebookEncouragementPopup_Closed;
                Nav.Popup.OpenPopup(new UpdateUserNamePopupParams(_pouSmash.UserData.UserName));
            }
        }
        #endregion
    }

}
