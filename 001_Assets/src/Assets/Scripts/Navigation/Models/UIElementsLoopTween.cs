/*
 * Finds the nearest PopupView above this object each time it is enabled and stops any stored loop
 * coroutine when it is disabled. It also defines a coroutine that snaps the scale to the idle
 * start value and then starts an endless ping-pong scale tween toward the idle end value.
 */
using UnityEngine;
using Assets.Plugins.Raldadex;
using System.Collections;

namespace Assets.Scripts.Navigation.Models
{
    public class UIElementsLoopTween : MonoBehaviour
    {
        [Header("Idle Anim Tween Variables")]
        public int IdleAnimCount = 1;
        public TweenObject IdleAnimScaleObject;
        public TweenObject IdleAnimRotationObject;

        [Header("Main Anim Tween Variables")] public int MainAnimCount = 1;
        public TweenObject MainAnimScaleObject;
        public TweenObject MainAnimRotationObject;

        public float AnimationDelay = 1f;

        private PopupView _popupView;

        // Coroutines
        private Coroutine _loopAnimationCoroutine;
        private float _passedTime;

        private void OnEnable() {
            Transform TempTransform = transform.parent;
            // The search starts at the parent, not this object, and runs until a PopupView is
            // found; once found, the cached reference makes later re-enables skip the loop
            // entirely.
            while (_popupView == null)
            {
                if (TempTransform.GetComponent<PopupView>() != null)
                {
                    _popupView = TempTransform.GetComponent<PopupView>();
                }
                else
                {
                    TempTransform = TempTransform.parent;
                }
            }
        }

        private void OnDisable() {

            // The null check keeps a second disable from stopping the same coroutine twice, and
            // clearing the field marks that no loop is running.
            if (_loopAnimationCoroutine != null) { 
                MELRETRACoroutineController.StopChildCoroutine(_loopAnimationCoroutine);
                _loopAnimationCoroutine = null;
            }
        }

        IEnumerator LoopAnimationCoroutine() {
            _passedTime = 0f;
            // just for safety..
            transform.localScale = IdleAnimScaleObject.StartVector;
            yield return null;
            LeanTween.scale(gameObject, IdleAnimScaleObject.EndVector, IdleAnimScaleObject.TweenTime)
                       .setEase(IdleAnimScaleObject.TweenType)
                       .setLoopType(LeanTweenType.pingPong);

            yield return null;
        }

        void MainRotationAnimation() {
        }
    }
}
