using Assets.Scripts.DTOs;
using System;
using UnityEngine;

namespace Assets.Scripts.Achievements
{
    public abstract class PouSocialPlatform : MonoBehaviour
    {
        /// <summary>
        /// Note: Used this to steady authentication with google play.
        /// This is not necessary for other platforms 
        /// </summary>
        public static bool AutoAuthenticate = false;
        public abstract void InitializePlatform();
        public abstract void Authenticate(Action<bool, string> callback = null);
        public abstract void SignOut();
        public abstract void Unlock(BaseAchievement achievement, Action<bool> callback = null);
        public abstract void SetProgress(BaseAchievement achievement, float progressAmount, Action<bool> callback = null);
    }
}
