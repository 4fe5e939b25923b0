// Stand-in for Google Play Games (GooglePlayGames): signing in succeeds as the one local player of this machine;
// achievement progress of the signed-in player is recorded in PlayGamesPlatform.Recorded, logged, and succeeds.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using PluginSupport;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
        }

        private readonly LocalUser _localUser = new LocalUser();

        public static readonly List<string> Recorded = new List<string>();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        // The client's options the game gave the platform before activating it.
        public static PlayGamesClientConfiguration Configuration { get; private set; }

        public ILocalUser localUser => _localUser;

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Configuration = configuration;

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// The silent flag is ignored and the callback always gets true a frame later, whereas the
        /// real plugin may show its sign-in screen or report a failure.
        /// </summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            PluginLoop.Later(() =>
            {
                _localUser.authenticated = true;
                if (DebugLogEnabled)
                    Debug.Log("Play Games: signed in as " + LocalPlayer.Name + " (" + LocalPlayer.Id + ")");
                callback?.Invoke(true);
            });
        }

        public void SignOut() => _localUser.authenticated = false;

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (_localUser.authenticated)
            {
                string line = $"ReportProgress {achievementID} {progress}";
                Recorded.Add(line);
                if (DebugLogEnabled)
                    Debug.Log("Play Games: " + line);
            }
            callback?.Invoke(_localUser.authenticated);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    // The client's options; nothing here depends on them.
    public class PlayGamesClientConfiguration
    {
        /// <summary>
        /// Each option method here returns the builder without storing anything, and Build gives an
        /// empty configuration, unlike the real builder, whose options shape the client.
        /// </summary>
        public class Builder
        {
            public Builder EnableSavedGames() => this;

            public Builder RequestEmail() => this;

            public Builder RequestIdToken() => this;

            public Builder RequestServerAuthCode(bool forceRefresh) => this;

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}
