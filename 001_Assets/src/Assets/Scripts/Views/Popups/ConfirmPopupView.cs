/*
 * Shows a confirmation message with the button label in upper case, taken from ConfirmPopupParams.
 * It plays the confirm sound on open. The chi energy controller object is hidden while the popup
 * is up and reactivated in OnClosed.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class ConfirmPopupView : PopupView
    {
        public Text TextInfo;
        public Text ButtonText;

        protected override void Open(NavParams navParams)
        {
            // The opening clip is assigned before base.Open runs, and the controller is hidden at
            // the same point.
            OpeningAudioClip = _pouSmash.AudioController.GetInGameEffectAudioClip(AudioClipTypes.ConfirmPopup);
            _pouSmash.ChiEnergyController.gameObject.SetActive(false);
            base.Open(navParams);

            ConfirmPopupParams confirmPopupParams = (ConfirmPopupParams)navParams;
            _pouSmash.AudioController.PlayConfirmAudio();
            InitializeVariables(confirmPopupParams.InfoText, confirmPopupParams.ButtonText);
        }

        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            _pouSmash.ChiEnergyController.gameObject.SetActive(true);
        }

        private void InitializeVariables(string infoText, string buttonText)
        {
            TextInfo.text = infoText;
            // ToUpper throws if ButtonText in the params is null.
            ButtonText.text = buttonText.ToUpper();
        }
    }
}
