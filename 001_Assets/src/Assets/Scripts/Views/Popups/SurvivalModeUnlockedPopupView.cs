/*
 * Shows a modal popup announcing that survival mode is unlocked. Open fades a dark backdrop in,
 * hides the chi energy indicator and scales the panel up from 0.3. Close runs those steps in
 * reverse. The okay button leads to Close, and the callback given to the most recent Open runs
 * once the closing tween completes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class SurvivalModeUnlockedPopupView : MonoBehaviour
    {
        public RectTransform TransparentBackground;

        private Action _closedCallback;
        public void Open(Action closedCallback = null)
        {
            _closedCallback = closedCallback;

            PouSmash.Instance.ChiEnergyController.SetVisibilityChiEnergyIndicator(false);

            TransparentBackground.gameObject.SetActive(true);
            // The backdrop fades to black at alpha 200/255 (about 0.78) over 0.2 seconds.
            LeanTween.color(TransparentBackground, new Color(0f, 0f, 0f, (200f / 255f)), 0.2f);

            gameObject.SetActive(true);
            transform.localScale = Vector3.one * 0.3f;
            LeanTween.scale(gameObject, Vector3.one, 0.45f);
        }
        public void Close()
        {
            LeanTween.color(TransparentBackground, new Color(0f, 0f, 0f, (0f / 255f)), 0.2f);
            // Hiding the objects, restoring the chi indicator and running the callback all wait
            // for the 0.2 second shrink to finish, so the callback never runs while the panel is
            // still visible.
            LeanTween.scale(gameObject, Vector3.one * 0.3f, 0.2f).setOnComplete(() =>
            {
                TransparentBackground.gameObject.SetActive(false);
                gameObject.SetActive(false);

                PouSmash.Instance.ChiEnergyController.SetVisibilityChiEnergyIndicator(true);

                if (_closedCallback != null)
                {
                    _closedCallback();
                }
            });
        }
        public void OnOkayButtonClicked()
        {
            Close();
        }
    }
}
