/*
 * Runs a tutorial popup window whose content is one container, chosen by TutorialPopupTypes from
 * an inspector-filled dictionary. OpenPopup activates the window and the chosen container, then
 * after the next fixed update scales the window up, and only then shows the buttons. ClosePopup
 * hides the buttons and scales down, deactivating everything only when that animation ends.
 * Opening, Opened, Closing and Closed events are raised around these steps, each carrying the
 * popup type.
 */
using System;
using Assets.Plugins.Raldadex;
using Shared;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Popup
{
    public class View_Tutorial_Popup : MonoBehaviour
    {
        /// <summary>
        /// Non-generic subclass of the generic dictionary, marked Serializable so PopupContainers
        /// can be stored on the component.
        /// </summary>
        [Serializable]
        public class TutorialPopupContainers : SerializableDictionary<TutorialPopupTypes, Transform>
        {
        }

        public CreaButton ButtonClose;
        public CreaButton ButtonContinue;
        public Transform TransformPopupContainer;
        [SerializeField]
        public TutorialPopupContainers PopupContainers = new TutorialPopupContainers();

        /// <summary>
        /// Type of the open popup. ClosePopup and DeactivateTutorialPopup read it, and it is reset
        /// to None after closing.
        /// </summary>
        private TutorialPopupTypes _currentTutorialPopupType;

        public event Action<TutorialPopupTypes> TutorialPopupOpening;
        public event Action<TutorialPopupTypes> TutorialPopupOpened;
        public event Action<TutorialPopupTypes> TutorialPopupClosing;
        public event Action<TutorialPopupTypes> TutorialPopupClosed;

        public void OpenPopup(TutorialPopupTypes tutorialPopupType)
        {
            _currentTutorialPopupType = tutorialPopupType;

            FireTutorialPopupOpening(tutorialPopupType);

            gameObject.SetActive(true);

            ActivateTutorialPopup(tutorialPopupType);

            // The window scales from 0.3 to full size over 0.3 seconds with an overshooting ease.
            // The buttons appear and Opened fires only when that completes.
            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                ArcheAnimation.Scale(TransformPopupContainer.gameObject, Vector2.one * 0.3f, Vector2.one, 0.3f, LeanTweenType.easeOutBack, 0.0f, AnimationTypes.Open,
                    () =>
                    {
                        SetButtonsVisibility(true);
                        FireTutorialPopupOpened(tutorialPopupType);
                    });
            });
        }

        public void ClosePopup()
        {
            // Copied into a local because the completion callback resets the field to None before
            // raising Closed, which still needs the closing type.
            var tutorialPopupType = _currentTutorialPopupType;

            FireTutorialPopupClosing(tutorialPopupType);

            // Buttons are hidden before the 0.2-second shrink from the current scale to 0.3, so
            // they are gone for the whole animation.
            SetButtonsVisibility(false);

            ArcheAnimation.Scale(TransformPopupContainer.gameObject, TransformPopupContainer.localScale, Vector2.one * 0.3f, 0.2f, LeanTweenType.easeInBack, 0.0f, AnimationTypes.Close,
                () =>
                {
                    gameObject.SetActive(false);
                    // Must run before the reset below, since it looks up the container by the
                    // current type field.
                    DeactivateTutorialPopup();
                    _currentTutorialPopupType = TutorialPopupTypes.None;

                    FireTutorialPopupClosed(tutorialPopupType);
                });
        }

        private void ActivateTutorialPopup(TutorialPopupTypes tutorialPopupType)
        {
            PopupContainers[tutorialPopupType].gameObject.SetActive(true);
        }

        private void DeactivateTutorialPopup()
        {
            PopupContainers[_currentTutorialPopupType].gameObject.SetActive(false);
        }

        private void SetButtonsVisibility(bool isVisible)
        {
            ButtonClose.gameObject.SetActive(isVisible);
            ButtonContinue.gameObject.SetActive(isVisible);
        }

        private void FireTutorialPopupOpening(TutorialPopupTypes tutorialPopupType)
        {
            if(TutorialPopupOpening != null)
            {
                TutorialPopupOpening(tutorialPopupType);
            }
        }

        private void FireTutorialPopupOpened(TutorialPopupTypes tutorialPopupType)
        {
            if(TutorialPopupOpened != null)
            {
                TutorialPopupOpened(tutorialPopupType);
            }
        }

        private void FireTutorialPopupClosing(TutorialPopupTypes tutorialPopupType)
        {
            if(TutorialPopupClosing != null)
            {
                TutorialPopupClosing(tutorialPopupType);
            }
        }

        private void FireTutorialPopupClosed(TutorialPopupTypes tutorialPopupType)
        {
            if(TutorialPopupClosed != null)
            {
                TutorialPopupClosed(tutorialPopupType);
            }
        }
    }
}
