// Stand-in for Unity's engine (UnityEngine): Social and the social platform interfaces (a plug-in sets Social.Active).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        // Unity's own platform before a plug-in takes over: nobody is signed in, so nothing can be reported.
        private class Local : ISocialPlatform, ILocalUser
        {
            public bool authenticated => false;
            public ILocalUser localUser => this;

            public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        }

        public static ISocialPlatform Active { get; set; } = new Local();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) =>
            Active.ReportProgress(achievementID, progress, callback);
    }
}
