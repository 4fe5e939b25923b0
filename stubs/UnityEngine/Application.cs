// Stand-in for Unity's engine (UnityEngine): Application, Screen and the platform enums (an Android phone on this machine).
using System;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        WebGLPlayer,
        WSAPlayerX86,
        WSAPlayerX64,
        WSAPlayerARM,
        SamsungTVPlayer
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        // Android, so the game's Android paths run.
        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static NetworkReachability internetReachability =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit() => Engine.Quit();
    }

    public static class Screen
    {
        // A portrait phone screen; the start program may set another size.
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
