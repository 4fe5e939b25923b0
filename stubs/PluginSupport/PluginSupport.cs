// Shared by the plug-in replacements and stand-ins: a hidden object on the player loop that runs their
// deferred work, and the one local player of this machine that the sign-in stand-ins answer with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace PluginSupport
{
    internal sealed class PluginLoop : MonoBehaviour
    {
        private static PluginLoop _instance;
        private readonly List<(int frame, Func<bool> ready, Action run)> _waiting = new List<(int, Func<bool>, Action)>();

        private static PluginLoop Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("PluginLoop");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<PluginLoop>();
                }
                return _instance;
            }
        }

        // Runs the action in a later frame's Update, as soon as ready (if given) says so.
        internal static void Later(Action run, Func<bool> ready = null) => Instance._waiting.Add((Time.frameCount, ready, run));

        // A component living on the hidden object (a plug-in's own updater), added on first use.
        internal static T Get<T>() where T : Component
        {
            T c = Instance.GetComponent<T>();
            return c != null ? c : Instance.gameObject.AddComponent<T>();
        }

        private void Update()
        {
            for (int i = 0; i < _waiting.Count; i++)
            {
                var w = _waiting[i];
                if (w.frame < Time.frameCount && (w.ready == null || w.ready()))
                {
                    _waiting.RemoveAt(i--);
                    w.run();
                }
            }
        }
    }

    internal static class LocalPlayer
    {
        private static byte[] _hash;

        private static byte[] Hash
        {
            get
            {
                if (_hash == null)
                {
                    string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    _hash = SHA256.HashData(Encoding.UTF8.GetBytes(machine + "/" + Environment.UserName));
                }
                return _hash;
            }
        }

        // A stable 16-digit numeric id, as social networks give.
        internal static string Id => (1000000000000000UL + BitConverter.ToUInt64(Hash, 0) % 9000000000000000UL).ToString();

        internal static string Name => Environment.UserName;

        // A stable GUID-like id of this device.
        internal static string DeviceId => new Guid(Hash.AsSpan(0, 16)).ToString();
    }
}
