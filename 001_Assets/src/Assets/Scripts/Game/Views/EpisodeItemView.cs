/*
 * Controls one chakra (episode) selection button on the island map. A button can be opened,
 * closed, pressed or returned to normal. Pressing makes this episode current in EpisodeController
 * and MapPanelView and registers the button with ChakraButtonsController, which remembers the
 * single pressed button so EpisodeButtonClick can reset the previous one. Unlock presentation
 * depends on a per-episode newly-opened flag in user progress. CheckLockAnimation waits until no
 * popup is open before running the caller's continuation, and PlayLockAnimation clears the flag
 * and plays the lock opening.
 */
using System;
using System.Collections;
using Assets.Scripts.Game.Map;
using Assets.Scripts.Helpers.Level;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Plugins.Raldadex;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class EpisodeItemView : MonoBehaviour
    {
        public static Action<EpisodeTypes> NewChakraOpened;

        public EpisodeTypes EpisodeType;
        public GameObject ButtonBackgroundEffect;

        public LockBehaviour LockBehaviour;

        public bool IsOpened;

        private bool _isLockAnimationFinished = true;

        /// <summary>
        /// Looked up through the singleton on every use, so the map panel and its island map must
        /// exist whenever a method that uses this runs.
        /// </summary>
        private ChakraButtonsController _chakraButtonsController => PouSmash.Instance.MapPanelView.IslandMapController.ChakraButtonsController;

        public void OpenButton()
        {
            IsOpened = true;
            GetComponent<Button>().interactable = true;
            LockBehaviour.gameObject.SetActive(false);
            EnableButtonBackgroundEffect(false);
        }

        /// <summary>
        /// Unlike OpenButton, this leaves IsOpened unchanged.
        /// </summary>
        public void CloseButton()
        {
            GetComponent<Button>().interactable = false;
            LockBehaviour.gameObject.SetActive(false);
            EnableButtonBackgroundEffect(false);
        }

        /// <summary>
        /// Updates the shared current-episode state and registers this view as the controller's
        /// pressed button. It then grows the button to 1.25× over 0.2 s and moves the island to
        /// this episode.
        /// </summary>
        public void SetButton_Pressed()
        {
            IsOpened = true;
            PouSmash.Instance.EpisodeController.CurrentEpisode = EpisodeType;
            PouSmash.Instance.MapPanelView.SelectedEpisodeType = EpisodeType;
            _chakraButtonsController.PressedEpisodeItemView = this;
            GetComponent<Button>().interactable = true;
            LockBehaviour.gameObject.SetActive(false);
            EnableButtonBackgroundEffect(true);
            LeanTween.scale(gameObject, Vector3.one * 1.25f, 0.2f).setEase(LeanTweenType.easeOutBack);
            PouSmash.Instance.IslandMapController.MoveIslandToSelectedEpisode(EpisodeType);
        }

        public void SetButton_Normal()
        {
            EnableButtonBackgroundEffect(false);
            LeanTween.scale(gameObject, Vector3.one * 1, 0.2f).setEase(LeanTweenType.easeOutBack);
        }

        public void PlayLockAnimation(Action continueCallback = null)
        {
            // Clears the newly-opened flag first, so ShouldPlayLockAnimation and
            // CheckLockAnimation no longer trigger for this episode.
            PouSmash.Instance.UserData.UserProgress.SetNewlyChakraOpened(EpisodeType, false);
            LockBehaviour.gameObject.SetActive(true);
            // The numeric arguments go directly to LockBehaviour.OpenLock. The callback runs the
            // caller's continuation when one was given.
            LockBehaviour.OpenLock(() =>
            {
                if (continueCallback != null)
                    continueCallback();
                else
                    return;
            }, 0.5f, 0.5f, 0.5f, 1.5f, true);
        }

        public bool ShouldPlayLockAnimation()
        {
            // Returns true only when the flag key exists and is set. The existence check runs
            // first, so the flag is read only for episodes that have a stored key.
            if (PouSmash.Instance.UserData.UserProgress.HasChakraNewlyOpenedKeyExist(EpisodeType) && PouSmash.Instance.UserData.UserProgress.GetChakraNewlyOpened(EpisodeType))
                return true;

            return false;
        }

        public void EpisodeButtonClick()
        {
            // Tapping the already-pressed button does nothing. Tapping another button first resets
            // the previous one to normal, then presses this one.
            if (_chakraButtonsController.PressedEpisodeItemView == null)
            {
                SetButton_Pressed();
            }
            else if (_chakraButtonsController.PressedEpisodeItemView != this)
            {
                _chakraButtonsController.PressedEpisodeItemView.SetButton_Normal();
                SetButton_Pressed();
            }
        }

        private void EnableButtonBackgroundEffect(bool active)
        {
            if (ButtonBackgroundEffect != null)
                ButtonBackgroundEffect.SetActive(active);
        }

        public void CheckLockAnimation(Action continueCallback = null)
        {
            int maxAchievedLevel = PouSmash.Instance.UserData.UserProgress.MaxAchievedLevelId;
            // The episode reached is derived from the highest completed level.
            EpisodeTypes maxReachedEpisode = PousmashUtil.GetMaxReachedEpisode(maxAchievedLevel);

            LockBehaviour.gameObject.SetActive(false);

            // The lock object is hidden in every case. The wait starts only for episodes up to the
            // reached one whose newly-opened flag is set, and this method neither clears the flag
            // nor plays the animation.
            if (EpisodeType <= maxReachedEpisode
            && PouSmash.Instance.UserData.UserProgress.HasChakraNewlyOpenedKeyExist(EpisodeType)
            && PouSmash.Instance.UserData.UserProgress.GetChakraNewlyOpened(EpisodeType))
            {
                MELRETRACoroutineController.StartChildCoroutine(CheckPopupIsActiveCoroutine(continueCallback));
            }
        }

        /// <summary>
        /// For the reached episode, makes it current, centers the island on it and enlarges its
        /// button. Every episode up to and including the reached one becomes interactable.
        /// </summary>
        private void CheckIsLastChakraButton()
        {
            int maxAchievedLevel = PouSmash.Instance.UserData.UserProgress.MaxAchievedLevelId;
            EpisodeTypes maxReachedEpisode = PousmashUtil.GetMaxReachedEpisode(maxAchievedLevel);

            if (EpisodeType == maxReachedEpisode)
            {
                PouSmash.Instance.EpisodeController.CurrentEpisode = EpisodeType;
                PouSmash.Instance.MapPanelView.IslandMapController.MoveIslandToSelectedEpisode(EpisodeType);
                transform.localScale = Vector3.one * 1.25f;

                if (ButtonBackgroundEffect != null)
                    ButtonBackgroundEffect.SetActive(true);
            }

            if (EpisodeType <= maxReachedEpisode)
            {
                GetComponent<Button>().interactable = true;
            }
        }

        /// <summary>
        /// Waits 2 s, then polls once a second, so the continuation runs only after Nav reports no
        /// active popup.
        /// </summary>
        private IEnumerator CheckPopupIsActiveCoroutine(Action continueCallback = null)
        {
            yield return new WaitForSeconds(2f);

            while (Nav.Popup.ActivePopupView != null)
                yield return new WaitForSeconds(1f);

            if (continueCallback != null)
                continueCallback();
        }

        /// <summary>
        /// Raises the static event only when it has subscribers.
        /// </summary>
        private void FireNewChakraOpened(EpisodeTypes episodeType)
        {
            if (NewChakraOpened != null)
                NewChakraOpened(episodeType);
        }
    }
}
