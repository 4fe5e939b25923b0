using System;
using Assets.Scripts.Common;
using Assets.Scripts.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class NoInternetPopupView : MonoBehaviour
    {
        public Action Closed;
        public GameObject CheckInternetPanel;
        public GameObject TryAgainPanel;

        private GameObject _activePanel;
        
        private NoInternetState _noInternetState;
        private Action _onTryAgainPressed;

        /// <summary>
        /// Opens the <see cref="NoInternetPopupView"/>.
        /// </summary>
        /// <param name="noInternetState">The state to be shown in the panel.</param>
        /// <param name="onTryAgainPressedCallback">The callback to be invoked when the try again button is pressed</param>
        public void Open(NoInternetState noInternetState, Action onTryAgainPressedCallback = null)
        {
            gameObject.SetActive(true);
            _activePanel = null;

            _onTryAgainPressed = onTryAgainPressedCallback;

            InternetCheckController.Instance.SetCanvasVariables();
            SetInternetState(noInternetState);
        }

        /// <summary>
        /// Closes the <see cref="NoInternetPopupView"/>.
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);

            CheckInternetPanel.SetActive(false);
            TryAgainPanel.SetActive(false);

            if (Closed != null)
                Closed();
        }
        
        /// <summary>
        /// Sets the <see cref="NoInternetState"/> of the <see cref="NoInternetPopupView"/>.
        /// </summary>
        /// <param name="noInternetState">The requested state to be shown in the panel.</param>
        /// <param name="onTryAgainPressedCallback">The callback to be invoked when the try again button is pressed</param>
        public void SetInternetState(NoInternetState noInternetState, Action onTryAgainPressedCallback = null)
        {
            if (onTryAgainPressedCallback != null)
                _onTryAgainPressed = onTryAgainPressedCallback;
                
            _noInternetState = noInternetState;
            
            GameObject oldPanel = null;
            
            if (_activePanel != null)
                oldPanel = _activePanel;
            
            switch (noInternetState)
            {
                    case NoInternetState.Check:
                        _activePanel = CheckInternetPanel;
                        break;
                    case NoInternetState.TryAgain:
                        _activePanel = TryAgainPanel;
                        break;
                    default:
                        _activePanel = null;
                        break;
            }

            if (oldPanel != null)
            {
                oldPanel.SetActive(false);
                _activePanel.SetActive(true);
            }
            else
            {
                _activePanel.SetActive(true);
            }
        }
        
        public void TryAgainPanel_OnTryAgainButtonClick()
        {
            if (_onTryAgainPressed != null)
                _onTryAgainPressed();
            
            SetInternetState(NoInternetState.Check);
        }
    }
}
