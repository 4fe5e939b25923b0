/*
 * Shown when the server reports it is under construction. While this popup is open it takes the
 * place of the waiting-response popup: opening closes that popup and closing reopens it. The
 * try-again button closes this popup and then runs the continue callback taken from the nav
 * parameters.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Views.Popups
{
    public class UnderConstructionPopupView : PopupView
    {
        private Action _continueCallback;
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            // Open expects its parameters to be ServerUnderConstructionPopupParams, which carry
            // the callback used after try again.
            var navParameters = navParams as ServerUnderConstructionPopupParams;
            _continueCallback = navParameters.ContinueCallback;

            InternetCheckController.Instance.WaitingResponsePopupView.Close();
        }

        protected override void Close()
        {
            base.Close();

            InternetCheckController.Instance.WaitingResponsePopupView.Open();
        }

        public void OnTryAgainButtonClicked()
        {
            Nav.Popup.Close(ContentType.UnderConstructionPopup);
            // The handler is added after the close is requested. It filters by content type and
            // removes itself, so the callback runs once, only for this popup's own Closed event.
            Nav.Popup.Closed += UnderConstructionPopup_Closed;
        }

        private void UnderConstructionPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.UnderConstructionPopup)
                return;

            Nav.Popup.Closed -= UnderConstructionPopup_Closed;

            if (_continueCallback != null)
            {
                _continueCallback();
            }
        }
    }
}
