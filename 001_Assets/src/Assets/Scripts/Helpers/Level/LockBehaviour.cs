/*
 * Chains three LeanTween scale tweens: up to 1.2 times the starting scale after the delay, back to
 * that scale, then down to zero, and only then calls onOpened.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Helpers.Level
{
    // The lock over something newly opened: after a delay it swells, settles back, shrinks away, then reports.
    public class LockBehaviour : MonoBehaviour
    {
        public void OpenLock(Action onOpened, float delay, float swellTime, float settleTime, float vanishTime, bool hideWhenOpened)
        {
            Vector3 scale = transform.localScale;

            LeanTween.scale(gameObject, scale * 1.2f, swellTime).setDelay(delay).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
                LeanTween.scale(gameObject, scale, settleTime).setOnComplete(() =>
                    LeanTween.scale(gameObject, Vector3.zero, vanishTime).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                    {
                        if (hideWhenOpened)
                            gameObject.SetActive(false);

                        // The starting scale is put back after the lock vanishes, so it can be
                        // shown and opened again at its normal size.
                        transform.localScale = scale;

                        if (onOpened != null)
                            onOpened();
                    })));
        }
    }
}
