/*
 * Tweens a RectTransform's anchored position from where it is now to a target. LeanTween drives a
 * value from 0 to 1 that is used as the lerp factor, then onComplete is called.
 */
using System;
using UnityEngine;

namespace Assets.Raldadex.TormeVan
{
    // Small UI tweens over LeanTween (PopupView's Move animation).
    public static class TormeVan
    {
        public static void move(RectTransform rectTransform, Vector2 to, float time, Action onComplete)
        {
            Vector2 from = rectTransform.anchoredPosition;

            LeanTween.value(rectTransform.gameObject, value => rectTransform.anchoredPosition = Vector2.Lerp(from, to, value), 0f, 1f, time)
                .setOnComplete(onComplete);
        }
    }
}
