/*
 * Each test plays the game end to end through a GameWorld started with command-line style options,
 * then drives it with text commands: "click" names a view and its handler, "wait" advances the
 * given seconds, "type" fills an input field and "look" returns a text dump of the screen.
 * Assertions read the open popup, that dump, the client's Game.Instance state and the user records
 * held by world.Server. Several tests stop and restart the server between steps to show how the
 * game fails and retries. Each world is disposed by a using, so one test's game is torn down
 * before the next test starts.
 */
using System;
using System.IO;
using System.Reflection;
using Assets.Scripts.Common;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;
using Game = Assets.Scripts.PouSmash;

namespace PouSmash.Tests
{
    // Starting the game, signing in and the account, played as a user would.
    public class AccountTests
    {
        /// <summary>
        /// Null when there is no popup navigator or no popup is showing, so Assert.Null(Popup)
        /// means the screen is free of popups.
        /// </summary>
        private static ContentType? Popup => Nav.Popup?.ActivePopupView?.ContentType;

        /// <summary>
        /// Reads the slider from the registered loading popup definition, not from whichever popup
        /// is open. It throws if the popup navigator has not been created yet.
        /// </summary>
        private static float LoadingSlider => ((LoadingPopupView)Nav.Popup.Definitions[ContentType.LoadingPopup]).LoadingSlider.value;

        [Fact]
        public void FirstStartRegistersAGuestWhileTheBundlesDownloadAndOpensTheMap()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --chi 250");
            Assert.Equal(ContentType.AgreementPopup, Popup);
            world.Do("click AgreementPopupView OnContinueButtonClick");
            world.Do("wait 2");
            Assert.Equal(ContentType.LoginPopup, Popup);

            world.Do("click LoginPopupView OnGuestButtonClick");
            world.Do("wait 0.5");
            float early = LoadingSlider;
            world.Do("wait 1");
            // The bar must have started and kept moving. For example, 0.2 after half a second and
            // 0.5 a second later passes. A bar stuck at 0.2 fails, as does one still at 0, because
            // early must be at least 0.01 and at least 0.01 below the later value.
            Assert.InRange(early, 0.01f, LoadingSlider - 0.01f);

            world.StartOnMap();
            Assert.Contains("chi 250", world.Do("look"));
            // The ID the client saved is the only user the server holds, so the guest was
            // registered exactly once.
            Assert.Equal(PlayerPrefs.GetString("ID"), Assert.Single(world.Server.Users.All).Id);

            // The first day's reward waits for the island map without the loading screen over it: back from an episode.
            world.Do("click CommonUIController OnSmashButtonClick");
            world.Do("wait 2");
            world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            world.Do("wait 3");
            world.Do("click CommonUIController BackButtonClick");
            world.Do("wait 3");
            Assert.Equal(ContentType.DailyReward, Popup);
        }

        [Fact]
        public void SecondStartLogsTheSameUserInWithoutAgreementOrLogin()
        {
            using var world = GameWorld.Start("--tutorial-step 100");
            world.StartOnMap();
            string id = Game.Instance.UserData.UserId;

            world.Restart();
            // At most 300 steps of 0.1 s, so 30 simulated seconds, until a panel view is active.
            // Every step checks that neither the agreement nor the login popup has shown.
            for (int i = 0; i < 300 && Nav.Panel?.ActiveView == null; i++)
            {
                Assert.NotEqual(ContentType.AgreementPopup, Popup);
                Assert.NotEqual(ContentType.LoginPopup, Popup);
                world.Do("wait 0.1");
            }
            world.StartOnMap();
            Assert.Equal(id, Game.Instance.UserData.UserId);
            // Still one user, so the restart logged back in and did not register anew.
            Assert.Single(world.Server.Users.All);
        }

        [Fact]
        public void FacebookRegistrationAsksForAUsernameAndSavesIt()
        {
            using var world = GameWorld.Start("--tutorial-step 100");
            world.Do("click AgreementPopupView OnContinueButtonClick");
            world.Do("wait 2");
            world.Do("click LoginPopupView OnFacebookLoginButtonClick");
            world.Do("wait 3");
            Assert.Equal(ContentType.UpdateUserNamePopup, Popup);

            // Typing with no text leaves the field empty. The error shown must be the localized
            // empty-name message.
            world.Do("type InputFieldUserName");
            world.Do("click UpdateUsernamePopupView OnUpdateUserNameButtonClicked");
            Assert.Contains("TextError=" + I2.Loc.ScriptLocalization.Common_UserName_Empty, world.Do("look"));

            world.Do("type InputFieldUserName Smasher");
            world.Do("click UpdateUsernamePopupView OnUpdateUserNameButtonClicked");
            world.StartOnMap();
            var user = Assert.Single(world.Server.Users.All);
            Assert.Equal("Smasher", user.Name);
            Assert.Equal(Game.Instance.SocialController.FacebookUserID, user.FacebookId);
        }

        [Theory]
        [InlineData("OnOverrideAccountToFacebookButtonClicked")]
        [InlineData("OnOverrideFacebookToAccountButtonClicked")]
        public void GuestConvertsToFacebook(string overrideButton)
        {
            using var world = GameWorld.Start("--tutorial-step 100 --chi 100");
            world.StartOnMap();
            var guest = Assert.Single(world.Server.Users.All);
            string facebookId = null;
            // The Facebook id comes back through a callback, and the short wait lets it run before
            // the id is used.
            Facebook.Unity.FB.API("/me", Facebook.Unity.HttpMethod.GET, r => facebookId = (string)r.ResultDictionary["id"]);
            world.Do("wait 0.1");
            // Another phone has signed in with this Facebook player.
            var other = world.Server.Users.Create();
            other.FacebookId = facebookId;

            // As the island map opens it on a second session.
            Nav.Popup.OpenPopup(new FacebookEncouragementPopupParams(Game.Instance.Config.fbLoginChiEnergyReward));
            world.Do("wait 1");
            world.Do("click FacebookEncouragementPopupView OnConnectButtonClicked");
            world.Do("wait 2");
            Assert.Equal(ContentType.FacebookOverridePopup, Popup);

            world.Do("click FacebookOverridePopupView " + overrideButton);
            // One button moves the Facebook id onto the guest and clears it from the other user.
            // The other button switches the phone to the other user's account, which the map's
            // user ID then shows.
            if (overrideButton == "OnOverrideFacebookToAccountButtonClicked")
            {
                world.Do("wait 2");
                Assert.Null(Popup);
                Assert.Equal(facebookId, guest.FacebookId);
                Assert.Null(other.FacebookId);
                return;
            }
            world.Do("wait 3");
            world.StartOnMap();
            Assert.Equal(other.Id, Game.Instance.UserData.UserId);
        }

        [Fact]
        public void GuestConvertsToFacebookForChiThenNamesItself()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --chi 100");
            world.StartOnMap();
            int reward = Game.Instance.Config.fbLoginChiEnergyReward;
            Nav.Popup.OpenPopup(new FacebookEncouragementPopupParams(reward));
            world.Do("wait 1");
            // With no server the account is not converted, and no chi is given for it.
            world.StopServer();
            world.Do("click FacebookEncouragementPopupView OnConnectButtonClicked");
            world.Do("wait 3");
            Assert.Equal(ContentType.FacebookEncouragementPopup, Popup);
            Assert.Equal(100, Game.Instance.ChiEnergyController.CurrentChiEnergyAmount);
            world.StartServer();
            world.Do("click FacebookEncouragementPopupView OnConnectButtonClicked");
            world.Do("wait 3");
            Assert.Equal(ContentType.UpdateUserNamePopup, Popup);
            // Chi is given once, after the conversion succeeds. Both the server record and the
            // client wallet read 100 plus the reward, and the failed attempt without a server
            // added nothing.
            Assert.Equal(100 + reward, Assert.Single(world.Server.Users.All).Chi);
            Assert.Equal(100 + reward, Game.Instance.UserData.UserCurrency.chiEnergy);

            // A name the server did not get is an error, and the button tries again.
            world.StopServer();
            world.Do("type InputFieldUserName Smasher");
            world.Do("click UpdateUsernamePopupView OnUpdateUserNameButtonClicked");
            world.Do("wait 1");
            Assert.Contains("TextError=" + I2.Loc.ScriptLocalization.Common_Error, world.Do("look"));
            world.StartServer();
            world.Do("click UpdateUsernamePopupView OnUpdateUserNameButtonClicked");
            world.Do("wait 2");
            Assert.Null(Popup);
            Assert.Equal("Smasher", Assert.Single(world.Server.Users.All).Name);
        }

        [Fact]
        public void WithoutAServerTheNoInternetPopupRetriesOnceItIsBack()
        {
            using var world = GameWorld.Start("--tutorial-step 100");
            world.StopServer();
            // The server is stopped before the restart, so the login at startup fails and the
            // no-internet popup shows.
            world.Restart();
            world.Do("wait 2");
            Assert.Contains("NoInternetPopupView", world.Do("look"));

            world.StartServer();
            world.Do("click NoInternetPopupView TryAgainPanel_OnTryAgainButtonClick");
            world.StartOnMap();
        }

        [Fact]
        public void MaintenanceAndUpdatePopups()
        {
            using (var world = GameWorld.Start("--tutorial-step 100 --maintenance"))
            {
                Assert.Equal(ContentType.UnderConstructionPopup, Popup);
                // Under maintenance, trying again brings the same popup back, since the server
                // still reports maintenance.
                world.Do("click UnderConstructionPopupView OnTryAgainButtonClicked");
                world.Do("wait 2");
                Assert.Equal(ContentType.UnderConstructionPopup, Popup);
            }
            // On a device whose numbers have a decimal comma, too.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            using (var world = GameWorld.Start("--tutorial-step 100 --required-version 2"))
            {
                // The culture is put back as soon as the world has started, so only the startup
                // and its version check run under de-DE.
                System.Globalization.CultureInfo.CurrentCulture = culture;
                Assert.Equal(ContentType.GameUpdatePopup, Popup);
                // A required update offers no way to continue, so the dump lists no
                // ContinueButton.
                Assert.DoesNotContain("ContinueButton,", world.Do("look"));
                TextWriter console = Console.Out;
                var log = new StringWriter();
                // The opened URL is only logged to the console, so output is captured. The finally
                // restores the console even if the click throws.
                Console.SetOut(log);
                try
                {
                    world.Do("click GameUpdatePopupView OnUpdateButtonClick");
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.raldadex.pousmash", log.ToString());
            }
            // A newer version that is only the latest, not required, can be skipped with Continue.
            using (var world = GameWorld.Start("--tutorial-step 100 --latest-version 2"))
            {
                world.Do("click GameUpdatePopupView OnContinueButtonClick");
                world.StartOnMap();
            }
        }

        [Fact]
        public void FifteenIdleMinutesReloadAndLogInAgain()
        {
            using var world = GameWorld.Start("--tutorial-step 100");
            world.StartOnMap();
            Game first = Game.Instance;
            // The game reads the wall clock for the last input; a quarter of an hour goes by.
            FieldInfo lastInput = typeof(LoadingController).GetField("_lastInteractionTime", BindingFlags.Instance | BindingFlags.NonPublic);
            // Sixteen minutes ago is past the fifteen-minute idle limit named by the test.
            lastInput.SetValue(LoadingController.Instance, DateTime.UtcNow.AddMinutes(-16));
            world.Do("wait 1");
            world.StartOnMap();
            Assert.NotSame(first, Game.Instance);
            // A new Game instance shows the game reloaded, and a login count of two shows the
            // reload logged the same user in again.
            Assert.Equal(2, Assert.Single(world.Server.Users.All).TotalLoginCount);
        }
    }
}
