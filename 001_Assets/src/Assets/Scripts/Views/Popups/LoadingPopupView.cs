/*
 * Open stores the params' continue callback and resets the slider to zero with the slider and text
 * hidden; once the popup has opened, that callback runs.
 */
using Assets.Scripts.Navigation.Models;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    // The loading screen. LoadingController shows the slider and the text while asset bundles download.
    public class LoadingPopupView : PopupView
    {
        public Slider LoadingSlider;

        public Text LoadingText;

        private System.Action _continueCallback;

        protected override void Open(NavParams navParams)
        {
            _continueCallback = ((LoadingPopupParams)navParams).ContinueCallback;

            LoadingSlider.value = 0f;
            LoadingSlider.gameObject.SetActive(false);
            LoadingText.gameObject.SetActive(false);

            base.Open(navParams);
        }

        protected override void OnOpened()
        {
            base.OnOpened();

            if (_continueCallback != null)
            {
                // Cleared before it is invoked, so each Open's callback runs at most once even if
                // OnOpened is reached again.
                System.Action continueCallback = _continueCallback;
                _continueCallback = null;
                continueCallback();
            }
        }
    }
}
