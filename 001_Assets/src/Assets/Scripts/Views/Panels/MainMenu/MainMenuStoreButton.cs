/*
 * Switches the store button between its ad-video state and its countdown state. When an ad video
 * is available, the looping animation component is enabled and the timer panel hidden; otherwise
 * the panel is shown and UpdateStoreAdVideoTimer fills in the remaining time.
 */
using System;
using Assets.Scripts.Navigation.Models;
using PopupUIElementsTweenLoop = Assets.Scripts.Navigation.Models.UIElementsLoopTween;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Panels.MainMenu
{
    public class MainMenuStoreButton : MonoBehaviour
    {
        public GameObject KlaketAnimationObject;
        public GameObject StoreTimerObject;
        public Text StoreTimerText;

        private void Awake()
        {
        }

        public void EnableStoreAdVideo(bool active)
        {
            KlaketAnimationObject.GetComponent<PopupUIElementsTweenLoop>().enabled = active;
            EnableStoreTimerPanel(!active);
        }

        public void EnableStoreTimerPanel(bool active)
        {
            StoreTimerObject.SetActive(active);
        }
        
        /// <summary>
        /// Shows only the Minutes and Seconds parts, so 1 h 5 min 9 s is displayed as "05:09".
        /// </summary>
        public void UpdateStoreAdVideoTimer(TimeSpan remainingTime)
        {
            StoreTimerText.text = string.Format("{0:00}:{1:00}", remainingTime.Minutes, remainingTime.Seconds);
        }
    }
}
