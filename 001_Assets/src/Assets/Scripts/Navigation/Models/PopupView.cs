/*
 * Opens and closes a popup with one of several animations, plays an opening sound, and wires the
 * optional close button to Close. OpenPopup raises Opening, makes sure an AudioSource exists,
 * starts the chosen animation, and then calls the base Open. OnOpened runs when the animation
 * finishes. Closing mirrors this: it raises Closing, hides and unwires the close button,
 * re-enables particles on the view below in the popup manager, and calls base.Close and OnClosed
 * after the reverse animation. IsContentOpening blocks a second open while an animation is still
 * running.
 */
using System;
using Assets.Raldadex.TormeVan;
using Assets.Scripts.Common;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.PopupScripts;
using PouSmashLibrary.Data.Helpers;
using Enums = PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Navigation.Models
{
    public class PopupView : ContentBase
    {
        public Button PopupCloseButton;

        public AudioSource OpeningAudioSource;

        /// <summary>
        /// Set at the start of OpenPopup and cleared by every animation branch just before
        /// OnOpened, so repeated open calls during the animation are ignored.
        /// </summary>
        public bool IsContentOpening = false;

        public bool UseBlurredBackground = true;

        public PopupAnimationType AnimationType = PopupAnimationType.Scale;

        public float OpeningScaleTime = .45f;

        public bool WillPlayOpeningAudio = true;

        public event System.Action CloseStarted;

        #region Content manager methods

        public void OpenPopup(NavParams navParams, bool animate = true)
        {
            if (IsContentOpening)
                return;
            IsContentOpening = true;

            FireOpening();

            // Reuses an AudioSource already on the object, or adds one configured for one-shot
            // playback that does not start on awake.
            if (gameObject.GetComponent<AudioSource>() != null)
                OpeningAudioSource = gameObject.GetComponent<AudioSource>();
            else
            {
                OpeningAudioSource = gameObject.AddComponent<AudioSource>();
                OpeningAudioSource.loop = false;
                OpeningAudioSource.playOnAwake = false;
                OpeningAudioSource.volume = 1f;
            }

            // The shared popup sound plays only when the popup has no clip of its own, opening
            // audio is enabled, the popup is not the loading popup, and effects are on.
            if (OpeningAudioClip == null && _pouSmash != null && WillPlayOpeningAudio && ContentType != Enums.ContentType.LoadingPopup && _pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                if (_pouSmash.AudioController.CommonPopupAudioSource == null)
                    Debug.LogError("PopupView -> _pouSmash.AudioController.CommonPopupAudioSource NULLL!!!!");

                _pouSmash.AudioController.CommonPopupAudioSource.Play();
            }

            switch (AnimationType)
            {
                case PopupAnimationType.None:
                    gameObject.transform.localScale = Vector3.one;
                    gameObject.SetActive(true);
                    IsContentOpening = false;
                    OnOpened();

                    break;
                case PopupAnimationType.Scale:
                    // Scale grows from 0.45 to full size with an overshooting ease; OnOpened waits
                    // for the tween's completion.
                    transform.localScale = Vector3.one * .45f;
                    LeanTween.scale(gameObject, Vector3.one, OpeningScaleTime).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
                    {
                        IsContentOpening = false;
                        OnOpened();
                    });

                    break;
                case PopupAnimationType.Color:
                    IsContentOpening = false;
                    OnOpened();
                    break;
                // The transition branch starts hidden at zero scale and turns off the blurred
                // background; the view is restored to full scale and activated inside the
                // transition callback.
                case PopupAnimationType.Transition:
                    transform.localScale = Vector3.zero;
                    UseBlurredBackground = false;

                    _pouSmash.TransitionAnimationController.PlayAnimation(0f, () =>
                    {
                        gameObject.transform.localScale = Vector3.one;
                        gameObject.SetActive(true);
                        IsContentOpening = false;
                        OnOpened();
                    },
                    false);
                    break;
                case PopupAnimationType.Move:
                    ((RectTransform)GetComponent<RectTransform>()).anchoredPosition = new Vector2(0f, -1200f);

                    TormeVan.move(((RectTransform)GetComponent<RectTransform>()), new Vector2(0f, 0f), 0.45f, () =>
                    {
                        IsContentOpening = false;
                        OnOpened();
                    });
                    break;
            }

            // Open and the close-button setup run right after the animation starts, not when it
            // ends, so base state is set while the popup is still animating in.
            Open(navParams);
            SetCloseButtonVisibility(true);
        }

        public void ClosePopup()
        {
            if (CloseStarted != null)
                CloseStarted();
            Close();
        }

        protected override void Close()
        {
            FireClosing();

            SetCloseButtonVisibility(false);

            // Before the popup goes away, particles are re-enabled on the view that is second from
            // the top of the popup manager's stack, which is the one that will be shown again.
            if (Nav.Popup.PreviousOfPreviousActiveView != null)
                Nav.Popup.PreviousOfPreviousActiveView.EnableParticles(true);

            switch (AnimationType)
            {
                case PopupAnimationType.None:
                    base.Close();
                    OnClosed();
                    break;
                case PopupAnimationType.Scale:
                    // Scales back down to 0.45 with an ease-in that pulls back first; base.Close
                    // and OnClosed run when the tween completes.
                    LeanTween.scale(gameObject, Vector3.one * .45f, .3f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                    {
                        base.Close();
                        OnClosed();
                    });
                    break;
                case PopupAnimationType.Color:
                    break;
                case PopupAnimationType.Transition:

                    _pouSmash.TransitionAnimationController.PlayAnimation(0f, () =>
                    {
                        base.Close();
                        OnClosed();
                    },
                    false);

                    break;
                case PopupAnimationType.Move:

                    // The Move close slides to 1125 units below centre, not to the 1200-unit start
                    // of the opening.
                    TormeVan.move(((RectTransform)GetComponent<RectTransform>()), new Vector2(0f, -1125f), 0.45f, () =>
                    {
                        base.Close();
                        OnClosed();
                    });

                    break;
            }
        }

        /// <summary>
        /// Bypasses AnimationType and, unlike Close(), does not touch the particles of the view
        /// underneath. It either runs the scale-down tween or closes at once.
        /// </summary>
        protected void Close(bool useAnimation)
        {
            FireClosing();

            SetCloseButtonVisibility(false);

            if (useAnimation)
            {
                LeanTween.scale(gameObject, Vector3.one * .45f, .3f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                {
                    base.Close();
                    OnClosed();
                });
            }
            else
            {
                base.Close();
                OnClosed();
            }
        }

        #endregion Content manager methods

        /// <summary>
        /// Every open adds Close as a click listener and every close removes it, so the button
        /// triggers Close once per open cycle.
        /// </summary>
        protected void SetCloseButtonVisibility(bool willBeOpened)
        {
            if (PopupCloseButton != null)
            {
                if (willBeOpened)
                {
                    PopupCloseButton.gameObject.SetActive(true);
                    PopupCloseButton.onClick.AddListener(Close);
                }
                else
                {
                    PopupCloseButton.gameObject.SetActive(false);
                    PopupCloseButton.onClick.RemoveListener(Close);
                }
            }
        }

        public PouSmash _pouSmash { get { return PouSmash.Instance; } }

        /// <summary>
        /// When game music is playing, it is faded to fadeoutVolume over fadeoutTime seconds and
        /// the clip starts in the fade callback. Otherwise the clip starts at once. An AudioSource
        /// is created on demand in either case.
        /// </summary>
        public void PlayOpeningAudio(float audioClipLenghtOffset = 5, float fadeoutTime = .6f, float fadeoutVolume = .3f)
        {
            if (OpeningAudioClip == null || _pouSmash.AudioController.GetEffectStatus() == EffectStatus.Off)
                return;

            if (_pouSmash.AudioController.GameMusicAudioSource.isPlaying)
            {
                _pouSmash.AudioController.FadeOutAudio(_pouSmash.AudioController.GameMusicAudioSource, fadeoutTime, fadeoutVolume, true,

                () =>
                {
                    if (OpeningAudioSource == null)
                    {
                        OpeningAudioSource = gameObject.AddComponent<AudioSource>();
                        OpeningAudioSource.playOnAwake = false;
                        OpeningAudioSource.loop = false;
                        OpeningAudioSource.volume = 1f;
                    }

                    OpeningAudioSource.clip = OpeningAudioClip;
                    OpeningAudioSource.Play();
                });
            }
            else
            {
                if (OpeningAudioSource == null)
                {
                    OpeningAudioSource = gameObject.AddComponent<AudioSource>();
                    OpeningAudioSource.playOnAwake = false;
                    OpeningAudioSource.loop = false;
                    OpeningAudioSource.volume = 1f;
                }

                OpeningAudioSource.clip = OpeningAudioClip;
                OpeningAudioSource.Play();
            }

            // For confirm popups, music faded out above is faded back to full volume 3 seconds
            // later. The check runs right after the fade-out starts, so the music usually still
            // counts as playing.
            if (ContentType == Enums.ContentType.ConfirmPopup && _pouSmash.AudioController.GameMusicAudioSource.isPlaying)
            {
                _pouSmash.DoAfterGivenTime(3f, () =>
                {
                    _pouSmash.AudioController.FadeInAudio(_pouSmash.AudioController.GameMusicAudioSource, fadeoutTime, 1f);
                });
            }
        }

        /// <summary>
        /// Used for playing audioclips that played without fade-out
        /// </summary>
        public void PlayOpeningClipWithoutFade()
        {
            if (OpeningAudioClip == null || _pouSmash.AudioController.GetEffectStatus() == EffectStatus.Off)
                return;

            // Replaces OpeningAudioClip with the achievement clip, so after the first call this
            // popup's own clip is lost. This relies on OpeningAudioSource already being set, for
            // example by OpenPopup.
            OpeningAudioClip = _pouSmash.AudioController.GetInGameEffectAudioClip(AudioClipTypes.AchivementPopup);
            OpeningAudioSource.clip = OpeningAudioClip;
            OpeningAudioSource.Play();
        }

        private void FireClosing()
        {
            if (Closing != null)
                Closing(ContentType);
        }

        private void FireOpening()
        {
            if (Opening != null)
                Opening(ContentType);
        }
    }
}
