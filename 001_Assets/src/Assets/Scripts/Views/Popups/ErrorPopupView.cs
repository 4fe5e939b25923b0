/*
 * Shows the error message from ErrorPopupParams. Okay closes the popup through navigation and
 * waits for its Closed event, then runs the optional callback, or calls Close itself when none was
 * given.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class ErrorPopupView : PopupView
    {
        [UnityEngine.Header("Error Variables")]
        public Text ErrorText;
        private string _errorMessage;
        private ErrorCodes _errorCode;
        private Action _onOkeyButtonClicked;

        protected override void Open(NavParams navParams)
        {
            ErrorPopupParams errorPopupParams = (ErrorPopupParams)navParams;
            _errorMessage = errorPopupParams.ErrorMessage;
            _errorCode = errorPopupParams.ErrorCode;
            _onOkeyButtonClicked = errorPopupParams.OnOkeyButtonClicked;

            ErrorText.text = _errorMessage;

            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }

        public void OnOkeyButtonClick()
        {
            // The popup close is requested first and the Closed handler attached after it; the
            // handler ignores other popups and detaches itself, so it acts only once.
            Nav.Popup.Close(ContentType.ErrorPopup);
            Nav.Popup.Closed += ErrorPopup_Closed;
        }

        private void ErrorPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.ErrorPopup)
                return;

            Nav.Popup.Closed -= ErrorPopup_Closed;

            // The callback is stored at Open, so it belongs to the error currently shown.
            if (_onOkeyButtonClicked != null)
            {
                _onOkeyButtonClicked();
            }
            else
            {
                Close();
            }
        }

    }
}
