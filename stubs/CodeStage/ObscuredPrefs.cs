// Replacement for Anti-Cheat Toolkit's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes): plain PlayerPrefs
// underneath, a bool kept as an int and a byte array as base64 text.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Keys and values are stored in PlayerPrefs unencrypted, whereas the toolkit's ObscuredPrefs
    /// encrypts both.
    /// </summary>
    public static class ObscuredPrefs
    {
        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);

        public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

        public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);

        public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

        public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;

        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

        public static string GetString(string key) => PlayerPrefs.GetString(key, "");

        public static void SetByteArray(string key, byte[] value) => PlayerPrefs.SetString(key, Convert.ToBase64String(value));

        public static byte[] GetByteArray(string key) => Convert.FromBase64String(PlayerPrefs.GetString(key, ""));

        public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

        public static void DeleteAll() => PlayerPrefs.DeleteAll();
    }
}
