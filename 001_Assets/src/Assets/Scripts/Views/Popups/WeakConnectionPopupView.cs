/*
 * Pops a popup in by scaling it from 0.3 to full size and shrinks it out again, keeping an
 * okay-button callback that the button handler invokes.
 */
using Assets.Scripts.Common;
using System;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    public class WeakConnectionPopupView : MonoBehaviour
    {
        public Action Closed;
        private Action _onOkayPressed;
        public void Open(Action onOkayPressedCallback = null)
        {
            gameObject.SetActive(true);
            gameObject.transform.localScale = Vector3.one * 0.3f;
            LeanTween.scale(gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(()=>
            {
                // The callback is set only when the grow tween completes, so a click during the
                // animation runs the previous callback or nothing.
                _onOkayPressed = onOkayPressedCallback;
                InternetCheckController.Instance.SetCanvasVariables();

            });
        }

        public void Close()
        {
            LeanTween.scale(gameObject, Vector3.one * 0.3f, 0.2f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                gameObject.SetActive(false);

                // Closed fires only after the shrink tween ends and the object is inactive.
                Closed?.Invoke();
            });
        }

        public void WeakInternetForDownload_OnOkayButtonClick()
        {
            _onOkayPressed?.Invoke();
        }
    }
}
