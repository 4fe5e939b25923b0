using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    // Tells the player a newer version is out: a required update only offers the store,
    // an optional one also lets the player go on.
    public class GameUpdatePopupView : PopupView
    {
        public Button ContinueButton;

        private GameUpdatePopupParams _gameUpdatePopupParams;

        protected override void Open(NavParams navParams)
        {
            _gameUpdatePopupParams = (GameUpdatePopupParams)navParams;

            ContinueButton.gameObject.SetActive(_gameUpdatePopupParams.GameUpdateType == GameUpdateType.Optional);

            base.Open(navParams);
        }

        public void OnUpdateButtonClick()
        {
            if (_gameUpdatePopupParams.OnUpdateButtonPressedCallback != null)
            {
                _gameUpdatePopupParams.OnUpdateButtonPressedCallback();
            }
        }

        public void OnContinueButtonClick()
        {
            Nav.Popup.CloseAndDo(_gameUpdatePopupParams.OnContinueButtonPressedCallback);
        }
    }
}
