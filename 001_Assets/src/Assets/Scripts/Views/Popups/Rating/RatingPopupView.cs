/*
 * Rate-us popup. Opening it stores the current time under "RateUsShowDate" in obscured prefs and
 * shows the title and rating icons, with the close button hidden. A positive rating opens the
 * store listing and closes the popup. A negative one swaps in feedback text, hides the title and
 * icons, and reveals the close button.
 */
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using CodeStage.AntiCheat.ObscuredTypes;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups.Rating
{
    public class RatingPopupView : PopupView
    {
        public Text TextTitle;
        public Text TextDesc;
        public Transform TransformRateIcons;
        public Transform TransformCloseButton;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            RatingPopupParams popupParams = (RatingPopupParams)navParams;

            InitializeVariables();
        }

        protected override void Close()
        {
            base.Close();
        }

        private void InitializeVariables()
        {
            TextDesc.text = I2.Loc.ScriptLocalization.Rate_Desc;

            TransformCloseButton.gameObject.SetActive(false);

            TextTitle.gameObject.SetActive(true);
            TransformRateIcons.gameObject.SetActive(true);

            // The time is saved as DateTime's default ToString text, so its format follows the
            // current culture.
            ObscuredPrefs.SetString("RateUsShowDate", PousmashUtil.PouSmashDateTimeNow.ToString());
        }

        #region Public API

        /// <summary>
        /// Both choices set "RateUsClicked" to true, including after the popup has already been
        /// closed in the positive branch.
        /// </summary>
        public void OnRateButtonClicked(bool rateUp)
        {
            if (rateUp)
            {
                Application.OpenURL("market://details?id=com.raldadex.pousmash");
                Nav.Popup.Close(ContentType.PopupRatePopup);
            }
            else
            {
                TextDesc.text = I2.Loc.ScriptLocalization.Rate_Feedback_Desc;

                TextTitle.gameObject.SetActive(false);
                TransformRateIcons.gameObject.SetActive(false);
                TransformCloseButton.gameObject.SetActive(true);
            }
            ObscuredPrefs.SetBool("RateUsClicked", true);
        }

        public void OnCloseButtonClicked()
        {
            Nav.Popup.Close(ContentType.PopupRatePopup);
        }

        #endregion
    }
}
