/*
 * Fires the level-finish Animator's Play or Close trigger after an optional delay. It runs a
 * stored one-shot callback when the matching "ended" method is invoked. Each Open or Close stores
 * its callback immediately, replacing any earlier one that has not yet run, while the trigger
 * itself waits for the delay.
 */
using Assets.Plugins.Raldadex;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Common
{
    public class LevelFinishAnimationController : MonoBehaviour
    {
        public Animator LevelFinishAnimator;

        private System.Action _openedCallback;
        private System.Action _closedCallback;

        /// <summary>
        /// Hashing the trigger names once per instance lets SetTrigger skip a string lookup on
        /// every call.
        /// </summary>
        private readonly int _playHash = Animator.StringToHash("Play");
        private readonly int _closeHash = Animator.StringToHash("Close");
        private readonly int _resetHash = Animator.StringToHash("Reset");

        public void Open(float delay = 0f, System.Action openedCallback = null)
        {
            _openedCallback = openedCallback;
            // A delay of 0 still goes through the coroutine helper rather than setting the trigger
            // inline.
            MELRETRACoroutineController.DoAfterGivenTime(delay, () => 
            {
                LevelFinishAnimator.SetTrigger(_playHash);
            });
        }

        public void Close(float delay = 0f, System.Action closedCallback = null)
        {
            _closedCallback = closedCallback;
            MELRETRACoroutineController.DoAfterGivenTime(delay, () =>
            {
                LevelFinishAnimator.SetTrigger(_closeHash);
            });
        }

        public void LevelFinishAnimation_OpenAnimationEnded()
        {
            Debug.LogError("LevelFinishAnimation_OpenAnimationEnded");

            // The callback is cleared after it runs, so a repeated end notification does not
            // invoke it again.
            if (_openedCallback != null)
            {
                _openedCallback();
                _openedCallback = null;
            }
        }

        public void LevelFinishAnimation_CloseAnimationEnded()
        {
            Debug.LogError("LevelFinishAnimation_CloseAnimationEnded");

            if (_closedCallback != null)
            {
                _closedCallback();
                _closedCallback = null;
            }
        }
    }
}
