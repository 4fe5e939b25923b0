/*
 * Runs a screen transition. PlayAnimation blocks input by showing PressDisablerImage and plays the
 * Spine animation named by _openingAnimationName through the CreaSkeletonGraphic wrapper. When
 * that animation completes, it invokes the caller's callback, waits 0.1 through
 * MELRETRACoroutineController.DoAfterGivenTime, plays the _closingAnimationName animation, then
 * hides the image and resets the wrapper. The same callback is also queued in _openPanelCallback.
 * ScreenTransition_OpenAnimationEnded drains that queue when the Animator raises the event, then
 * fires the Reset trigger unless told to stop after close. Awake builds the wrapper, so it must
 * run before PlayAnimation.
 */
using Assets.Raldadex.CreaSpineHelper;
using Assets.Plugins.Raldadex;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class TransitionAnimationController : MonoBehaviour
    {
        public Animator ScreenTransitionAnimator;
        public SkeletonGraphic TransitionSkeletonGraphic;
        public Image PressDisablerImage;
        private CreaSkeletonGraphic _creaSkeletonGraphic;

        private readonly string _openingAnimationName = "giris";
        private readonly string _closingAnimationName = "cikis";

        /// <summary>
        /// Multicast delegate: each PlayAnimation call with a callback adds to it, so several
        /// queued callbacks all run together at the next ScreenTransition_OpenAnimationEnded.
        /// </summary>
        private Action _openPanelCallback;
        /// <summary>
        /// Overwritten by every PlayAnimation call, so only the most recent caller's choice decides
        /// whether the Reset trigger fires.
        /// </summary>
        private bool _stopAfterClose;

        private void Awake()
        {
            _creaSkeletonGraphic = new CreaSkeletonGraphic(TransitionSkeletonGraphic);
            PressDisablerImage.gameObject.SetActive(false);
        }

        public void PlayAnimation(float delay, Action animationEndCallback = null, bool stopAfterClose = false)
        {
            _stopAfterClose = stopAfterClose;

            if (animationEndCallback != null)
            {
                _openPanelCallback += animationEndCallback;
            }

            PressDisablerImage.gameObject.SetActive(true);

            _creaSkeletonGraphic.Play(_openingAnimationName, 1.5f, false, entry =>
            {
                if (animationEndCallback != null)
                {
                    animationEndCallback();
                }

                MELRETRACoroutineController.DoAfterGivenTime(0.1f, () =>
                {
                    _creaSkeletonGraphic.Play(_closingAnimationName, 1.5f, false, trackEntry =>
                    {
                        PressDisablerImage.gameObject.SetActive(false);
                        _creaSkeletonGraphic.Reset();
                    });
                });
            });
        }

        public void CloseAnimation()
        {
            ScreenTransitionAnimator.SetTrigger("Reset");
        }

        #region ANIMATION EVENTS

        public void ScreenTransition_OpenAnimationEnded()
        {
            if (_openPanelCallback != null)
            {
                _openPanelCallback();
                // Cleared after invoking, so a callback added once runs at most once through this
                // path.
                _openPanelCallback = null;
            }

            if (!_stopAfterClose)
            {
                ScreenTransitionAnimator.SetTrigger("Reset");
            }
        }

        #endregion

        private void PlaySpineAnimation(SkeletonGraphic skeleton, string animationName, Action callback = null)
        {
            skeleton.AnimationState.SetAnimation(0, animationName, false);
        }
    }
}
