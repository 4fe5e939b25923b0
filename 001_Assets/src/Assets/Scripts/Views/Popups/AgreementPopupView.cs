/*
 * Shows the user agreement popup and picks which agreement panel is visible from the current
 * language. Two buttons open the privacy policy and terms pages in the browser. On continue it
 * asks navigation to close it and then invokes the callback from its open parameters. The callback
 * is delivered through the navigation Closed event, so it runs after this popup has closed.
 */
using System;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class AgreementPopupView : PopupView
    {
        [Header("AgreementPopupView Variables")]
        public GameObject NormalAgreementPanel;
        public GameObject EnglishAgreementPanel;

        private Action _continueCallback;

        private void OnEnable()
        {
            // When the language is Arabic the English panel is shown; any other language shows the
            // normal panel. Exactly one panel is active.
            EnglishAgreementPanel.SetActive(LocalizationManager.CurrentLanguage == "Arabic");
            NormalAgreementPanel.SetActive(LocalizationManager.CurrentLanguage != "Arabic");
        }

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            var popupNavParams = navParams as UserAgreementPopupParams;

            // Parameters are expected to be UserAgreementPopupParams; the callback kept here runs
            // after the popup closes.
            _continueCallback = popupNavParams.ContinueCallback;
        }

        protected override void Close()
        {
            base.Close();
        }

        public void OnPrivacyPolicyButtonClick()
        {
            Application.OpenURL("http://publisher.example/privacy-policy");
        }

        public void OnTermsOfServiceButtonClick()
        {
            Application.OpenURL("http://publisher.example/user-agreement");
        }

        public void OnContinueButtonClick()
        {
            Nav.Popup.Close(ContentType.UserAgreementPopupView);
            Nav.Popup.Closed += AgreementPopup_Closed;
        }

        private void AgreementPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.UserAgreementPopupView)
                return;

            // Closed events for other popups are skipped above; unsubscribing here makes the
            // callback run once per continue.
            Nav.Popup.Closed -= AgreementPopup_Closed;

            if (_continueCallback != null)
            {
                _continueCallback();
            }
        }

        private void OnAgreementToggleChanged(bool value)
        {

        }
    }
}
