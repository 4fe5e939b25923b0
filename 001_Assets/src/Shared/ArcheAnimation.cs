using System;
using UnityEngine;

namespace Shared
{
    public enum AnimationTypes
    {
        Open,
        Close
    }

    // Opening and closing tweens of UI panels over LeanTween: an opening panel is shown before it grows,
    // a closing one is hidden once it has shrunk.
    public static class ArcheAnimation
    {
        public static void Scale(GameObject target, Vector3 from, Vector3 to, float time, LeanTweenType easeType, float delay,
            AnimationTypes animationType, Action onComplete = null)
        {
            if (animationType == AnimationTypes.Open)
                target.SetActive(true);

            target.transform.localScale = from;

            LeanTween.scale(target, to, time).setEase(easeType).setDelay(delay).setOnComplete(() =>
            {
                if (animationType == AnimationTypes.Close)
                    target.SetActive(false);

                if (onComplete != null)
                    onComplete();
            });
        }
    }
}
