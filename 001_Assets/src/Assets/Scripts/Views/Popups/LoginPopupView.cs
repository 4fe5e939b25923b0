/*
 * Shows the login popup that offers guest or Facebook registration, and displays the chi energy
 * reward for connecting Facebook. A button click records which choice was made, asks the navigator
 * to close this popup and subscribes to its Closed event. When the navigator reports that the
 * LoginPopup has closed, the matching callback from LoginPopupParams runs and both flags are
 * cleared.
 */
using System;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class LoginPopupView : PopupView
    {
        public Text FacebookConnectChiBonusText;
        
        private Action _onRegisterGuestButtonClicked;
        private Action _onRegisterFacebookButtonClicked;

        private bool _guestButtonPressed;
        private bool _facebookButtonPressed;
        protected override void Open(NavParams navParams)
        {
            // The as-cast gives null for any other NavParams type; the callbacks then keep
            // whatever they held before.
            var loginPopupParam = navParams as LoginPopupParams;
            if (loginPopupParam != null)
            {
                _onRegisterGuestButtonClicked       = loginPopupParam.RegisterGuestButtonContinueCallback;
                _onRegisterFacebookButtonClicked    = loginPopupParam.RegisterFacebookButtonContinueCallback;
            }

            
            // "{0:n0}" adds group separators, which are then turned into dots; under a culture
            // that groups with commas, 1500 becomes "x1.500".
            FacebookConnectChiBonusText.text = "x" + String.Format("{0:n0}", _pouSmash.Config.fbLoginChiEnergyReward).Replace(',', '.');

            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }

        public void OnGuestButtonClick()
        {
            Nav.Popup.Close(PouSmashLibrary.Data.Helpers.Enums.ContentType.LoginPopup);
            Nav.Popup.Closed += LoginPopup_Closed;

            _guestButtonPressed = true;
        }

        public void OnFacebookLoginButtonClick()
        {
            Nav.Popup.Close(PouSmashLibrary.Data.Helpers.Enums.ContentType.LoginPopup);
            Nav.Popup.Closed += LoginPopup_Closed;
            
            _facebookButtonPressed = true;
        }

        /// <summary>
        /// Closed is raised for every popup, so other content types are ignored. The handler
        /// removes itself so it runs once per click. Guest wins if both flags are set.
        /// </summary>
        void LoginPopup_Closed(PouSmashLibrary.Data.Helpers.Enums.ContentType contentType)
        {
            if (contentType != PouSmashLibrary.Data.Helpers.Enums.ContentType.LoginPopup)
                return;

            Nav.Popup.Closed -= LoginPopup_Closed;
            
            if (_guestButtonPressed)
            {
                if (_onRegisterGuestButtonClicked != null)
                    _onRegisterGuestButtonClicked();
            }
            else if (_facebookButtonPressed)
            {
                if (_onRegisterFacebookButtonClicked != null)
                    _onRegisterFacebookButtonClicked();
            }
            
            _guestButtonPressed = false;
            _facebookButtonPressed = false;
        }
    }
}
