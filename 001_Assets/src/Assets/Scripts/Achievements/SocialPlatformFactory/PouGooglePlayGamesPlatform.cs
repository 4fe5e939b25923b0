/*
 * Connects the game to Google Play Games for sign-in and achievements. InitializePlatform runs its
 * setup once per process, counts launches in ObscuredPrefs, and after configuring and activating
 * the Play Games platform schedules Authenticate four seconds later; a successful sign-in resets
 * that count. Unlock and SetProgress pass achievement reports to the active social platform, and
 * Unlock does so only for a signed-in user.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts.DTOs;
using CodeStage.AntiCheat.ObscuredTypes;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using UnityEngine;

namespace Assets.Scripts.Achievements.SocialPlatformFactory
{
    public class PouGooglePlayGamesPlatform : PouSocialPlatform
    {
        /// <summary>
        /// True from the start of a sign-in until its callback runs; together with Authenticated it
        /// blocks overlapping Authenticate calls.
        /// </summary>
        private bool _authenticating;

        public bool Authenticated
        {
            get
            {
                return Social.Active.localUser.authenticated;
            }
        }

        public bool Authenticating
        {
            get
            {
                return this._authenticating;
            }
        }

        public override void InitializePlatform()
        {
            // AutoAuthenticate is static and is set before any other step, so the setup below runs
            // at most once per process, even when the launch count ends it early.
            if (!AutoAuthenticate)
            {
                AutoAuthenticate = true;

                int sessionCount = 0;
                if (ObscuredPrefs.HasKey("GPGS_SessionCount"))
                    sessionCount = ObscuredPrefs.GetInt("GPGS_SessionCount");

                sessionCount++;
                ObscuredPrefs.SetInt("GPGS_SessionCount", sessionCount);
                Debug.LogError("GPGS_SessionCount: " + sessionCount);
                // The count rises by one each time this point is reached, and only a successful
                // sign-in sets it back to 0, so if launches 1 and 2 never sign in, launch 3 stores
                // 3 and returns here without activating Play Games.
                if (sessionCount >= 3)
                    return;

                Debug.LogError("GPGS_SessionCount Continue");
                PlayGamesClientConfiguration config =
                new PlayGamesClientConfiguration.Builder()
                    .EnableSavedGames()
                    .RequestEmail()
                    .RequestIdToken()
                    .RequestServerAuthCode(false)
                    .Build();

                PlayGamesPlatform.InitializeInstance(config);
                PlayGamesPlatform.DebugLogEnabled = true;
                PlayGamesPlatform.Activate();
                MELRETRACoroutineController.DoAfterGivenTime(4f, () =>
                {
                    Authenticate();
                });
            }

        }

        public override void Authenticate(Action<bool, string> callback = null)
        {
            // A call made while already signed in or mid-sign-in returns here without invoking the
            // callback.
            if (this.Authenticated || this.Authenticating)
            {
                Debug.LogWarning("Ignoring repeated call to Authenticate().");
                return;
            }

            // Sign in with Google Play Games
            this._authenticating = true;
            PlayGamesPlatform.Instance.Authenticate((bool success) =>
            {
                Debug.LogError("Authenticate:" + success);
                // Cleared before the callback runs, so the callback may start another sign-in.
                this._authenticating = false;
                if (callback != null)
                    callback(success, null);

                ObscuredPrefs.SetBool("GPGS_LastSessionSuccess", success);
                if (success)
                {
                    // Reset session count
                    ObscuredPrefs.SetInt("GPGS_SessionCount", 0);
                }
            }, false);
        }

        public override void SignOut()
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        public override void Unlock(BaseAchievement achievement, Action<bool> callback = null)
        {
            // When no user is signed in, nothing is reported and the callback is never called.
            if (PlayGamesPlatform.Instance.localUser.authenticated)
            {
                Social.Active.ReportProgress(achievement.GooglePlayGameServiceId,
                                             100.0f,
                                             callback);
            }
        }

        public override void SetProgress(BaseAchievement achievement, float progressAmount, Action<bool> callback = null)
        {
            // Sends the achievement's StableProgress plus progressAmount, for example 40 and 10
            // report 50, and unlike Unlock it makes no sign-in check first.
            Social.ReportProgress(achievement.GooglePlayGameServiceId,
                                  achievement.StableProgress + progressAmount,
                                  callback);
        }
    }
}
