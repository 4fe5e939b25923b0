/*
 * Builds a controller whose SDK start-up runs at once; LoginWithFacebook waits for that start-up
 * when needed, signs in with read permissions, stores the user id, then asks the Graph API for the
 * profile's gender. Shares report their outcome through FacebookShareStarted rather than a
 * callback.
 */
using System;
using Facebook.Unity;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Common
{
    // The player's Facebook side: sign-in (id and gender) and sharing on the wall.
    public class SocialController
    {
        private static readonly string[] ReadPermissions = { "public_profile", "email" };

        public event Action<bool, FacebookShareTypes> FacebookShareStarted;

        public readonly LorlaNia LorlaNia = new LorlaNia();

        public string FacebookUserID { get; private set; }
        public string FacebookGender { get; private set; }

        public bool IsLoggedIn
        {
            // The id is set right after sign-in, so this is true even if the profile read
            // afterwards fails.
            get { return FB.IsLoggedIn && !string.IsNullOrEmpty(FacebookUserID); }
        }

        public static SocialController Initialize()
        {
            var socialController = new SocialController();
            // Starts the SDK with no callback; readiness is learned through IsInitialized.
            socialController.LorlaNia.Init(null);
            return socialController;
        }

        // Signs in, then reads the player's profile; the callback (may be null) hears whether both went well.
        public void LoginWithFacebook(Action<bool> callback)
        {
            if (!LorlaNia.IsInitialized())
            {
                // Queues itself on the start-up and runs again once the SDK is ready.
                LorlaNia.Init(() => LoginWithFacebook(callback));
                return;
            }

            FB.LogInWithReadPermissions(ReadPermissions, loginResult =>
            {
                // Cancelled, errored or token-less results all count as failure, reported as
                // false.
                if (!IsSuccessful(loginResult) || loginResult.AccessToken == null)
                {
                    Debug.LogWarning("Facebook login failed: " + (loginResult == null ? "no result" : loginResult.Error));
                    if (callback != null)
                        callback(false);
                    return;
                }

                FacebookUserID = loginResult.AccessToken.UserId;

                FB.API("/me?fields=id,name,gender", HttpMethod.GET, graphResult =>
                {
                    bool isSuccessful = IsSuccessful(graphResult);
                    if (isSuccessful)
                    {
                        object gender;
                        graphResult.ResultDictionary.TryGetValue("gender", out gender);
                        // Null when the field is absent or not a string.
                        FacebookGender = gender as string;
                    }

                    if (callback != null)
                        callback(isSuccessful);
                });
            });
        }

        public void ShareOnWall(Uri contentUrl, string contentTitle, string contentDescription)
        {
            FB.ShareLink(contentUrl, contentTitle, contentDescription, null, shareResult =>
            {
                if (FacebookShareStarted != null)
                    FacebookShareStarted(IsSuccessful(shareResult), FacebookShareTypes.ShareOnWall);
            });
        }

        private static bool IsSuccessful(IResult result)
        {
            // A result succeeds only when present, free of errors and not cancelled.
            return result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled;
        }
    }

    // The Facebook SDK's start-up: initialises it and logs the app's activation. The SDK starts up once and calls back
    // only its first Init, so a caller who asks while it is starting waits for that one.
    public class LorlaNia
    {
        private bool _isInitStarted;
        private Action _onInitialized;

        public bool IsInitialized()
        {
            return FB.IsInitialized;
        }

        public void Init(Action onInitialized)
        {
            // Callbacks accumulate, so every caller during start-up is called once; adding null
            // changes nothing.
            _onInitialized += onInitialized;
            if (_isInitStarted)
                return;

            // An Init after start-up has finished only queues its callback, and no later run calls
            // it; LoginWithFacebook checks IsInitialized before calling Init.
            _isInitStarted = true;
            FB.Init(() =>
            {
                FB.ActivateApp();
                if (_onInitialized != null)
                    _onInitialized();
                // Cleared after running, so each queued callback runs once.
                _onInitialized = null;
            });
        }
    }
}
