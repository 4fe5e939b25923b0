// Replacement for LeanTween: tweens advanced by the engine's clock on a hidden updater; they apply their values
// (scale, position, UI colour, a float) every frame and call setOnComplete when they end. Looping tweens never end.
using System;
using System.Collections.Generic;
using PluginSupport;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    notUsed,
    linear,
    clamp,
    pingPong,
    easeInSine,
    easeInCubic,
    easeOutCubic,
    easeOutExpo,
    easeInBack,
    easeOutBack,
    easeInOutBack,
    easeOutBounce
}

public class LTDescr
{
    private static int _lastId;

    public readonly int id = ++_lastId;

    internal readonly GameObject target;
    internal readonly float time;
    internal float delay;
    internal float passed;
    internal bool started;
    internal bool paused;
    internal bool backwards;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal LeanTweenType loop = LeanTweenType.notUsed;
    internal Action begin;
    internal Action<float> apply;
    internal Action onComplete;

    internal LTDescr(GameObject target, float time)
    {
        this.target = target;
        this.time = time;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setLoopPingPong() => setLoopType(LeanTweenType.pingPong);

    public LTDescr setLoopClamp() => setLoopType(LeanTweenType.clamp);

    public LTDescr setLoopType(LeanTweenType loopType)
    {
        loop = loopType;
        return this;
    }

    // Eased progress for a ratio 0..1 (the back eases overshoot).
    internal float Eased(float t)
    {
        const float s = 1.70158f;
        switch (ease)
        {
            case LeanTweenType.easeInSine:
                return 1f - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeInCubic:
                return t * t * t;
            case LeanTweenType.easeOutCubic:
                return 1f - (1f - t) * (1f - t) * (1f - t);
            case LeanTweenType.easeOutExpo:
                return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case LeanTweenType.easeInBack:
                return t * t * ((s + 1) * t - s);
            case LeanTweenType.easeOutBack:
                t -= 1f;
                return t * t * ((s + 1) * t + s) + 1f;
            case LeanTweenType.easeInOutBack:
                const float s2 = s * 1.525f;
                return t < 0.5f
                    ? 2 * t * 2 * t * ((s2 + 1) * 2 * t - s2) / 2
                    : ((2 * t - 2) * (2 * t - 2) * ((s2 + 1) * (2 * t - 2) + s2) + 2) / 2;
            case LeanTweenType.easeOutBounce:
                if (t < 1 / 2.75f)
                    return 7.5625f * t * t;
                if (t < 2 / 2.75f)
                    return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                if (t < 2.5f / 2.75f)
                    return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
            default:
                return t;
        }
    }

    // Advances by dt; true once the tween has ended.
    internal bool Advance(float dt)
    {
        if (paused)
            return false;
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f)
                return false;
            dt = -delay;
        }
        if (!started)
        {
            started = true;
            begin?.Invoke();
        }
        passed += dt;
        if (loop == LeanTweenType.notUsed)
        {
            float ratio = time > 0f ? Mathf.Min(passed / time, 1f) : 1f;
            apply(Eased(ratio));
            return ratio >= 1f;
        }
        while (time > 0f && passed >= time)
        {
            passed -= time;
            if (loop == LeanTweenType.pingPong)
                backwards = !backwards;
        }
        float r = time > 0f ? passed / time : 1f;
        apply(Eased(backwards ? 1f - r : r));
        return false;
    }
}

public class LeanTween : MonoBehaviour
{
    private readonly List<LTDescr> _tweens = new List<LTDescr>();

    private static List<LTDescr> Tweens => PluginLoop.Get<LeanTween>()._tweens;

    private void Update()
    {
        foreach (LTDescr tween in _tweens.ToArray())
        {
            if (!_tweens.Contains(tween))
                continue;
            if (tween.target == null)
            {
                _tweens.Remove(tween);
                continue;
            }
            if (tween.Advance(Time.deltaTime))
            {
                _tweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }

    private static LTDescr Add(GameObject gameObject, float time, Action begin, Action<float> apply)
    {
        var tween = new LTDescr(gameObject, time) { begin = begin, apply = apply };
        Tweens.Add(tween);
        return tween;
    }

    private static Vector3 Between(Vector3 from, Vector3 to, float t) => from + (to - from) * t;

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(gameObject, time, () => from = gameObject.transform.localScale, t => gameObject.transform.localScale = Between(from, to, t));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(gameObject, time, () => from = gameObject.transform.position, t => gameObject.transform.position = Between(from, to, t));
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        float from = 0f;
        return Add(gameObject, time, () => from = gameObject.transform.localPosition.y, t =>
        {
            Vector3 p = gameObject.transform.localPosition;
            gameObject.transform.localPosition = new Vector3(p.x, from + (to - from) * t, p.z);
        });
    }

    // Tweens the colour of the object's UI graphic (Image, Text, RawImage).
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        // Unlike LeanTween, whose color on a GameObject tweens the renderer's material colour,
        // this stub drives only a UI Graphic; an object without one still gets a running tween
        // that changes nothing.
        Graphic graphic = gameObject.GetComponent<Graphic>();
        Color from = default;
        return Add(gameObject, time, () => from = graphic != null ? graphic.color : to, t =>
        {
            if (graphic != null)
                graphic.color = new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        });
    }

    public static LTDescr color(RectTransform rectTransform, Color to, float time) => color(rectTransform.gameObject, to, time);

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        Add(gameObject, time, null, t => callOnUpdate(from + (to - from) * t));

    public static void cancel(GameObject gameObject) => Tweens.RemoveAll(t => t.target == gameObject);

    public static void cancelAll() => Tweens.Clear();

    public static void pause(GameObject gameObject) => Tweens.ForEach(t => t.paused |= t.target == gameObject);

    public static void resume(GameObject gameObject) => Tweens.ForEach(t => t.paused &= t.target != gameObject);
}
