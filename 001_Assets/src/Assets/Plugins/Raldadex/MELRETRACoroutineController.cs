/*
 * Builds the host lazily on first use through Host and then reuses it. Every start path goes
 * through StartChildCoroutine and so through Host, while StopChildCoroutine reads the field
 * directly and never creates a host. The delay helpers wrap an action in a one-step coroutine that
 * yields a Unity wait instruction and then invokes the action. They return the Coroutine so
 * callers can stop it before it fires.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Plugins.Raldadex
{
    // Runs coroutines for objects that may be disabled or are not MonoBehaviours, on a hidden host that
    // survives scene loads. The methods also serve as extensions: coroutine.StopChildCoroutine(), 0.5f.DoAfterGivenTime(...).
    public static class MELRETRACoroutineController
    {
        private static CoroutineHost _host;

        private static CoroutineHost Host
        {
            get
            {
                // Unity overloads == for objects, so a host destroyed elsewhere also compares
                // equal to null, and a fresh one is built.
                if (_host == null)
                {
                    var hostObject = new GameObject("MELRETRACoroutineController");
                    UnityEngine.Object.DontDestroyOnLoad(hostObject);
                    _host = hostObject.AddComponent<CoroutineHost>();
                }

                return _host;
            }
        }

        public static Coroutine StartChildCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(routine);
        }

        public static void StopChildCoroutine(this Coroutine coroutine)
        {
            // With a null coroutine, or no host built yet, nothing of this class can be running,
            // so the call does nothing.
            if (coroutine != null && _host != null)
                _host.StopCoroutine(coroutine);
        }

        public static Coroutine DoAfterGivenTime(this float seconds, Action action)
        {
            return StartChildCoroutine(DoAfterGivenTimeCoroutine(seconds, action));
        }

        public static Coroutine DoAfterFixedUpdate(Action action)
        {
            return StartChildCoroutine(DoAfterFixedUpdateCoroutine(action));
        }

        private static IEnumerator DoAfterGivenTimeCoroutine(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            // Runs once, after at least the given seconds of scaled time; a null action throws
            // only at this point, not when scheduled.
            action.Invoke();
        }

        private static IEnumerator DoAfterFixedUpdateCoroutine(Action action)
        {
            yield return new WaitForFixedUpdate();
            action.Invoke();
        }

        private class CoroutineHost : MonoBehaviour
        {
        }
    }
}
