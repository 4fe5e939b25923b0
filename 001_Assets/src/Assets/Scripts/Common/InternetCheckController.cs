using System;
using System.Linq;
using Assets.Scripts.Constants;
using Assets.Scripts.Views.Popups;
using UnityEngine;

namespace Assets.Scripts.Common
{
    // Shows the connection overlays (no internet with its retry, waiting for the server) on its own Canvas,
    // above every screen.
    public class InternetCheckController : MonoBehaviour
    {
        public static InternetCheckController Instance;

        public NoInternetPopupView NoInternetPopupView;
        public WaitingResponsePopupView WaitingResponsePopupView;

        private void Awake()
        {
            Instance = this;
        }

        public void OpenNoInternetPopup()
        {
            NoInternetPopupView.Open(NoInternetState.Check);
        }

        public void CloseNoInternetPopup()
        {
            if (NoInternetPopupView.gameObject.activeSelf)
                NoInternetPopupView.Close();
        }

        public void ChangeInternetCheckState(NoInternetState noInternetState, Action onTryAgainPressed)
        {
            NoInternetPopupView.SetInternetState(noInternetState, onTryAgainPressed);
        }

        // Sorts this controller's canvas above every other one, so the overlay it shows covers the screens.
        public void SetCanvasVariables()
        {
            Canvas canvas = GetComponent<Canvas>();
            int topSortingOrder = FindObjectsOfType<Canvas>().Where(other => other != canvas)
                .Select(other => other.sortingOrder).DefaultIfEmpty(0).Max();

            canvas.overrideSorting = true;
            canvas.sortingOrder = topSortingOrder + 1;
        }
    }
}
