// Stand-in for Unity's engine (UnityEngine): Time, the simulated clock (60 frames and 50 fixed steps a second, never the wall clock).
namespace UnityEngine
{
    public static class Time
    {
        private static double _time;
        private static double _fixedTime;
        private static double _unscaledTime;
        private static bool _inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float deltaTime => _inFixed ? fixedDeltaTime : Engine.FrameTime * timeScale;
        public static float time => (float)timeAsDouble;

        internal static double timeAsDouble => _inFixed ? _fixedTime : _time;
        internal static double unscaledTimeAsDouble => _unscaledTime;

        internal static void BeginFrame()
        {
            frameCount++;
            _time += Engine.FrameTime * timeScale;
            _unscaledTime += Engine.FrameTime;
        }

        // True while fixed steps are due to catch up with the frame's time (none while timeScale is 0).
        internal static bool NextFixedStep()
        {
            if (_fixedTime + fixedDeltaTime > _time + 1e-6)
                return false;
            _fixedTime += fixedDeltaTime;
            _inFixed = true;
            return true;
        }

        internal static void EndFixed() => _inFixed = false;

        internal static void Reset()
        {
            _time = _fixedTime = _unscaledTime = 0;
            _inFixed = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
