// Stand-in for Unity's engine (UnityEngine): AndroidJavaClass/AndroidJavaObject, a device answering only the calls that read its android_id.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string className;

        public AndroidJavaObject(string className) => this.className = className;

        /// <summary>
        /// Only getContentResolver on the activity object answers; every other call throws
        /// NotSupportedException, while Unity forwards any call to the Java object.
        /// </summary>
        public T Call<T>(string methodName, params object[] args)
        {
            if (className == "android.app.Activity" && methodName == "getContentResolver")
                return (T)(object)new AndroidJavaObject("android.content.ContentResolver");
            throw Unknown(methodName);
        }

        protected Exception Unknown(string member) => new NotSupportedException($"{className}.{member} is not on the device stand-in");
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            throw Unknown(fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.provider.Settings$Secure" && methodName == "getString" && args.Length == 2 && (string)args[1] == "android_id")
                return (T)(object)AndroidId();
            throw Unknown(methodName);
        }

        // 16 hex digits, like Android's, stable for this machine (its machine-id, else its name and user).
        private static string AndroidId()
        {
            string source = File.Exists("/etc/machine-id")
                ? File.ReadAllText("/etc/machine-id").Trim()
                : Environment.MachineName + "/" + Environment.UserName;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
            return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
        }
    }
}
