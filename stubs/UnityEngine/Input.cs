// Stand-in for Unity's engine (UnityEngine): touch input set by the start program, and the Camera (screen = world).
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        None = 0,
        I = 105
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Touch[] _next = new Touch[0];
        private static Touch[] _touches = new Touch[0];

        public static Touch[] touches => _touches.ToArray();
        public static int touchCount => _touches.Length;
        public static Touch GetTouch(int index) => _touches[index];

        // The device is a phone: a touch counts as a held key (as Unity's touch-as-mouse does), and there is no keyboard.
        public static bool anyKey => _touches.Length > 0;
        public static bool GetKeyDown(KeyCode key) => false;

        // Engine hook: these touches are seen during the next frame only.
        public static void SetTouches(params Touch[] touches) => _next = touches;

        internal static void BeginFrame()
        {
            _touches = _next;
            _next = new Touch[0];
        }

        internal static void EndFrame() => _touches = new Touch[0];

        internal static void Reset() => _next = _touches = new Touch[0];
    }

    public class Camera : Behaviour
    {
        // The enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera[] all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return all.FirstOrDefault(c => c.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}
