// Replacement for Chronos: global clocks that pause, kept by the Timekeeper, and Timelines that follow one
// (timeScale, fixedDeltaTime and WaitForSeconds stop while their clock is paused).
using System.Collections.Generic;
using UnityEngine;

namespace Chronos
{
    public enum TimelineMode
    {
        Local,
        Global
    }

    public class GlobalClock
    {
        public bool paused;
    }

    public class Timekeeper : MonoBehaviour
    {
        private static Timekeeper _instance;
        private readonly Dictionary<string, GlobalClock> _clocks = new Dictionary<string, GlobalClock>();

        // The scene's timekeeper, or a new one when the scene has none.
        public static Timekeeper instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<Timekeeper>();
                if (_instance == null)
                    _instance = new GameObject("Timekeeper").AddComponent<Timekeeper>();
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
                _instance = this;
        }

        // Clocks are made on first use of their key.
        public GlobalClock Clock(string key)
        {
            if (!_clocks.TryGetValue(key, out GlobalClock clock))
                _clocks[key] = clock = new GlobalClock();
            return clock;
        }
    }

    public class Timeline : MonoBehaviour
    {
        // Only global clocks are used: the timeline follows the clock of globalClockKey.
        public TimelineMode mode = TimelineMode.Global;
        public string globalClockKey = "Root";
        public bool rewindable = true;

        public GlobalClock clock => Timekeeper.instance.Clock(globalClockKey);

        public float timeScale => clock.paused ? 0f : Time.timeScale;

        public float fixedDeltaTime => clock.paused ? 0f : Time.fixedDeltaTime * Time.timeScale;

        public CustomYieldInstruction WaitForSeconds(float seconds) => new WaitForTimelineSeconds(this, seconds);

        // Counts the frames' time while the clock runs; each poll comes from a later frame.
        private sealed class WaitForTimelineSeconds : CustomYieldInstruction
        {
            private readonly Timeline _timeline;
            private readonly float _seconds;
            private float _elapsed;
            private int _frame;

            public WaitForTimelineSeconds(Timeline timeline, float seconds)
            {
                _timeline = timeline;
                _seconds = seconds;
                _frame = Time.frameCount;
            }

            public override bool keepWaiting
            {
                get
                {
                    if (_frame != Time.frameCount)
                    {
                        _frame = Time.frameCount;
                        if (!_timeline.clock.paused)
                            _elapsed += Time.deltaTime;
                    }
                    return _elapsed < _seconds - 1e-5f;
                }
            }
        }
    }
}

namespace Chronos.Example
{
    // The Chronos examples' base: a behaviour with the Timeline of its object.
    [RequireComponent(typeof(Timeline))]
    public class ExampleBaseBehaviour : MonoBehaviour
    {
        public Timeline time => GetComponent<Timeline>();
    }
}
