/*
 * Runs the main menu panel: opens the daily reward and spell crystal popups, and links the
 * player's account to Facebook. LoginWithFacebook logs in when needed and converts the account
 * only while no platform user id is stored. The one-shot completion handler either stores the new
 * id or opens the Facebook popup when the conversion fails on an already-linked account.
 */
using Assets.Scripts;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Plugins.Raldadex;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Views.Panels
{
    public class MainMenuPanelView : PanelView
    {
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Runs OnClosed directly after base.Close, so the closed handling has finished when
        /// CloseNow returns.
        /// </summary>
        public void CloseNow()
        {
            base.Close();
            OnClosed();
        }

        public void OnPlayClicked()
        {
        }

        public void OnDailyRewardClick()
        {
            Nav.Popup.Open(ContentType.DailyReward);
        }

        public void OnBuySpellButtonClick()
        {
            Nav.Popup.Open(ContentType.BuySpellCrystals);
        }

        public void LoginWithFacebook()
        {
            // There are four cases. With no stored id and no login, it logs in and then converts.
            // With no id but a login, it converts at once. With a stored id and no login, it only
            // logs in. With a stored id and a login, it does nothing.
            if (string.IsNullOrEmpty(PouSmash.Instance.UserData.PlatformUserId))
            {
                if (!PouSmash.Instance.SocialController.IsLoggedIn)
                {
                    PouSmash.Instance.SocialController.LoginWithFacebook((bool isSuccessful) =>
                    {
                        if (!isSuccessful)
                        {
                            Debug.LogError("FB Connection ERROR !!!");
                            return;
                        }
                        // The completion handler is attached just before each conversion request
                        // and removes itself when it fires, so each request gets one callback.
                        PouSmash.ConvertAccountToFacebookCompleted += ConvertAccountToFacebookCompleted;
                        PouSmash.Instance.ConvertAccountToFacebook(PouSmash.Instance.SocialController.FacebookUserID);
                    });
                }
                else
                {
                    PouSmash.ConvertAccountToFacebookCompleted += ConvertAccountToFacebookCompleted;
                    PouSmash.Instance.ConvertAccountToFacebook(PouSmash.Instance.SocialController.FacebookUserID);
                }
            }
            else
            {
                if (!PouSmash.Instance.SocialController.IsLoggedIn)
                {
                    PouSmash.Instance.SocialController.LoginWithFacebook((bool isSuccessful) =>
                    {
                        if (!isSuccessful)
                        {
                            Debug.LogError("FB Connection ERROR !!!");
                            return;
                        }
                    });
                }
            }
        }
        
        private void ConvertAccountToFacebookCompleted(bool isSuccess, bool alreadyHaveFBAccount, string platformUserId)
        {
            // Detaching first means a later conversion cannot make this handler run twice.
            PouSmash.ConvertAccountToFacebookCompleted -= ConvertAccountToFacebookCompleted;
            // A failure without alreadyHaveFBAccount shows the player nothing.
            if (!isSuccess)
            {
                if (alreadyHaveFBAccount)
                {
                    // If user had been connected with another device to facebook before, this popup will be activated,
                    // because ConvertAccount function will return error if the account that user tries to login is already
                    // linked with a PlayFab account
                    Nav.Popup.Open(ContentType.FacebookPopup);
                }
            }
            else
            {
                Debug.LogError("SUCCESS !! PouSmash.Instance.SocialController.FacebookUserID :: " + PouSmash.Instance.SocialController.FacebookUserID);
                // Once the returned id is stored, later LoginWithFacebook calls skip the
                // conversion.
                PouSmash.Instance.UserData.PlatformUserId = platformUserId;
            }
        }
    }
}
