/*
 * Plays the screens around the levels through a GameWorld driven by text commands. Do runs
 * "click", "tap", "drag" and "wait", and "look" returns a text description of what is shown, which
 * tests search for expected fragments. Each test starts its own world through StartOnMap with
 * server arguments such as the tutorial step and the number of levels passed. Tests then check
 * both the game's state and the server's record of the player. NextSession restarts the world and
 * returns to the map as a new launch, so tests can see what persists between sessions.
 */
using System;
using System.Linq;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // The screens around the levels, played from the map with the start program's commands against the server stand-in.
    public class ScreensTests : IDisposable
    {
        /// <summary>
        /// Not readonly: StartOnMap assigns it, and a test may dispose it and start another.
        /// </summary>
        private GameWorld _world;

        private static Assets.Scripts.PouSmash Game => Assets.Scripts.PouSmash.Instance;

        /// <summary>
        /// The server's record of the player; claims, chi, tutorial step, spells and mails are
        /// checked against it.
        /// </summary>
        private GameServer.User ServerUser => _world.Server.Users.All.First();

        public void Dispose()
        {
            // Null-conditional, because _world stays null when no world was started.
            _world?.Dispose();
        }

        /// <summary>
        /// The default argument starts past the tutorial; the tutorial tests pass their own step
        /// and level counts.
        /// </summary>
        private void StartOnMap(string serverArgs = "--tutorial-step 100")
        {
            _world = GameWorld.Start(serverArgs);
            _world.StartOnMap();
        }

        [Fact]
        public void AnAchievementCompletedInALevelIsShownAfterItAndItsRewardIsPaid()
        {
            StartOnMap();
            // The achievement for killing a civilian, whose id and reward are checked after the
            // level.
            BaseAchievement oops = Game.Achievements.OfType<KillAchievement>().Single(a => a.KillType == KillTypes.Civilian);
            // Chi before the level, so the payout can be checked as an exact difference.
            int chi = Game.UserData.UserCurrency.chiEnergy;

            _world.PlayFromMap("LevelItem_1");
            Game.GamePanelView.WaveManager.CreateEnemyOutOfWave(EnemyType.Civilian1, EpisodeTypes.FirstChakra, DirectionTypes.Down,
                Game.GamePanelView.WaveManager.SpawnPoses[2].position, Game.GamePanelView.EnemySpawnContainer);
            _world.Do("wait 1");
            StandardEnemyBehaviour civilian = Game.GamePanelView.SpawnedEnemiesDict.Values.First(e => e.IsActuallyFriend);
            // Sets a touch at the civilian's position directly, rather than going through the
            // player program's tap.
            Input.SetTouches(new Touch { position = civilian.transform.position, phase = TouchPhase.Began });
            _world.Do("wait 5");

            // The achievement popup comes first. Only after its Okey does the game-over popup
            // show.
            Assert.Equal(ContentType.AchievementPopup, Nav.Popup.ActivePopupView.ContentType);
            Assert.Contains("AchievementNameText=Oops", _world.Do("look"));
            _world.Do("click AchievementPopupView OnOkeyButtonPressed");
            _world.Do("wait 3");

            Assert.Equal(ContentType.GameOverPopup, Nav.Popup.ActivePopupView.ContentType);
            Assert.True(ServerUser.Achievements[oops.AchievementId].IsClaimed);
            // Server and client both show chi raised by exactly the reward.
            Assert.Equal(chi + oops.Reward.Amount, ServerUser.Chi);
            Assert.Equal(chi + oops.Reward.Amount, Game.UserData.UserCurrency.chiEnergy);
        }

        [Fact]
        public void TheLeaderboardListsTheServersPlayersFromTheMenuAndAfterASurvivalRun()
        {
            StartOnMap("--tutorial-step 100 --levels-passed 20");
            GameServer.User best = _world.Server.Users.Create();
            best.Name = "Best";
            // A high score of 1200 ranks Best above the player's 0; the look output prints it as
            // 1.200.
            best.Survival[1] = new GameServer.SurvivalRecord { HighScore = 1200 };

            _world.Do("click CommonUIController OnLeaderboardButtonClick");
            _world.Do("wait 2");
            Assert.Contains("RankText=1.; UserNameText=Best; UserScoreText=1.200; RankText=2.; UserNameText=Player1; UserScoreText=0", _world.Do("look"));
            _world.Do("click LeaderboardPopupView Close");

            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("click GameTypeSelectionPopupView OnSurvivalButtonClick");
            _world.CloseThePopupsBeforePlay();
            // No taps, so the survival run ends by itself. The wait is bounded at 300 one-second
            // rounds.
            for (int i = 0; i < 300 && Nav.Popup.ActivePopupView?.ContentType != ContentType.SurvivalEndingPopup; i++)
                _world.Do("wait 1");
            _world.Do("click SurvivalEndingPopupView OnLeaderboardButtonClick");
            _world.Do("wait 2");

            Assert.Equal(ContentType.LeaderboardPopup, Nav.Popup.ActivePopupView.ContentType);
            // The player's score after the run is left out of the expected text.
            Assert.Contains("RankText=1.; UserNameText=Best; UserScoreText=1.200; RankText=2.; UserNameText=Player1", _world.Do("look"));
        }

        [Fact]
        public void TheSoundSettingsOfTheMenuAndThePauseMenuChangeTheAudioAndAreKept()
        {
            StartOnMap();
            // Both clicks mute from the starting state: menu music and button effects.
            _world.Do("click View_MainMenu_Settings OnMusicButtonClick");
            _world.Do("click View_MainMenu_Settings OnEffectButtonClick");
            Assert.True(Game.AudioController.MainMenuAudioSource.mute);
            Assert.True(Game.AudioController.CommonButtonAudioSource.mute);

            _world.PlayFromMap("LevelItem_1");
            _world.Do("click CommonUIController OnPauseButtonClick");
            _world.Do("wait 1");
            var pause = (Assets.Scripts.Views.Popups.PausePopupView)Nav.Popup.ActivePopupView;
            // The pause menu's buttons unmute them again. The sliders then set music to 0.5 and
            // effects to 0.25.
            _world.Do("click PausePopupView OnMusicButtonClick");
            _world.Do("click PausePopupView OnEffectButtonClick");
            pause.MusicVolumeSlider.value = 0.5f;
            pause.EffectsVolumeSlider.value = 0.25f;
            Assert.False(Game.AudioController.GameMusicAudioSource.mute);
            Assert.Equal(0.5f, Game.AudioController.GameMusicAudioSource.volume);
            Assert.False(Game.AudioController.CommonButtonAudioSource.mute);
            Assert.Equal(0.25f, Game.AudioController.CommonButtonAudioSource.volume);

            // After a restart the unmuted state and both volumes are kept.
            _world.Restart();
            _world.StartOnMap();
            Assert.False(Game.AudioController.MainMenuAudioSource.mute);
            Assert.Equal(0.5f, Game.AudioController.GameMusicAudioSource.volume);
            Assert.Equal(0.25f, Game.AudioController.CommonButtonAudioSource.volume);
            // A mute made from the menu is kept across the next restart as well.
            _world.Do("click View_MainMenu_Settings OnEffectButtonClick");
            _world.Restart();
            _world.StartOnMap();
            Assert.True(Game.AudioController.CommonButtonAudioSource.mute);
            // Turned on from the menu, the effects play at full volume, as the pause menu's button sets them.
            _world.Do("click View_MainMenu_Settings OnEffectButtonClick");
            Assert.False(Game.AudioController.CommonButtonAudioSource.mute);
            Assert.Equal(1f, Game.AudioController.GetEffectsVolume());
        }

        [Fact]
        public void RateUsOpensOnTheConfiguredSessionComesBackAfterLaterAndNotAfterRating()
        {
            StartOnMap();
            Assert.Equal(ContentType.DailyReward, _world.ReturnToIslandMap());
            _world.Do("click DailyRewardPopupView OnDailyRewardButtonClick");
            _world.Do("wait 3");
            // Sessions 2 up to rateUsAfterSessions - 1 show no rate popup, and the next one does.
            // With rateUsAfterSessions = 5, sessions 2, 3 and 4 pass without it and session 5
            // shows it.
            for (int session = 2; session < Game.Config.rateUsAfterSessions; session++)
            {
                NextSession();
                Assert.NotEqual(ContentType.PopupRatePopup, _world.ReturnToIslandMap());
            }
            NextSession();
            Assert.Equal(ContentType.PopupRatePopup, _world.ReturnToIslandMap());
            // Closing without rating postpones the popup, so the next session does not show it.
            _world.Do("click RatingPopupView OnCloseButtonClicked");

            NextSession();
            Assert.NotEqual(ContentType.PopupRatePopup, _world.ReturnToIslandMap());
            // Shown the configured days ago
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("RateUsShowDate",
                Assets.Scripts.PousmashUtil.PouSmashDateTimeNow.AddDays(-Game.Config.rateUsLaterAfterDays).ToString());
            // With the stored show date moved back by rateUsLaterAfterDays, this session treats
            // the delay as over.
            NextSession();
            Assert.Equal(ContentType.PopupRatePopup, _world.ReturnToIslandMap());
            // Rating logs an OpenURL line to the console, which Logged captures.
            Assert.Contains("OpenURL: market://details?id=com.raldadex.pousmash", Logged("click RatingPopupView OnRateButtonClicked true"));

            NextSession();
            // Once rated, the popup stays away.
            Assert.NotEqual(ContentType.PopupRatePopup, _world.ReturnToIslandMap());
        }

        [Fact]
        public void AllowingNotificationsSendsTheIdAndAMailReachesTheServerButAnEmptyOneIsRefused()
        {
            StartOnMap();
            // Opened directly rather than through a flow that leads to it.
            Nav.Popup.Open(ContentType.NotificationRequestPopup);
            _world.Do("wait 1");
            _world.Do("click NotificationPopupView OnAllowNotificationsButtonClicked");
            _world.Do("wait 2");
            // The server holds the same user id that OneSignal reports, and that id is not empty.
            Assert.Equal(OneSignal.GetPermissionSubscriptionState().subscriptionStatus.userId, ServerUser.NotificationId);
            Assert.False(string.IsNullOrEmpty(ServerUser.NotificationId));

            _world.Do("click CommonUIController OnSendMailButtonClicked");
            _world.Do("wait 1");
            var mail = (Assets.Scripts.Views.Popups.SendMailPopupView)Nav.Popup.ActivePopupView;
            mail.InputFieldSubject.text = "Hello";
            // A subject without a body is refused with a body-empty error.
            _world.Do("click SendMailPopupView OnSendMailButtonClicked");
            _world.Do("wait 1");
            Assert.Contains("TextError=Body is empty", _world.Do("look"));
            mail.InputFieldBody.text = "Nice game";
            // With no server the mail is not sent: an error, and the buttons work again.
            _world.StopServer();
            _world.Do("click SendMailPopupView OnSendMailButtonClicked");
            _world.Do("wait 1");
            Assert.Contains("TextError=" + I2.Loc.ScriptLocalization.Common_Error, _world.Do("look"));
            // With the server back, the same click succeeds.
            _world.StartServer();
            _world.Do("click SendMailPopupView OnSendMailButtonClicked");
            _world.Do("wait 2");

            // Exactly one mail arrives, subject and body joined by a newline; the failed attempt
            // left nothing.
            Assert.Equal(new[] { "Hello\nNice game" }, ServerUser.Mails);
            Assert.Equal(ContentType.ConfirmPopup, Nav.Popup.ActivePopupView.ContentType);
        }

        [Fact]
        public void TheEnemiesInfoShowsTheChakrasEnemiesOneByOneWithNextAndPrevious()
        {
            StartOnMap();
            _world.Do("click CommonUIController OnEnemiesButtonClick");
            _world.Do("wait 1");
            var info = (Assets.Scripts.Views.Popups.CharactersInfoPopupView)Nav.Popup.ActivePopupView;
            var snap = info.CharacterScrollRect.GetComponent<UnityEngine.UI.Extensions.HorizontalScrollSnap>();
            // The scroll snap decides which item is on screen; Shown reads the item at its current
            // screen.
            EnemyType Shown() => info.CharacterScrollRect.GetComponentsInChildren<Assets.Scripts.Game.Views.CharacterInfoItemView>()[snap.CurrentScreen()].EnemyType;

            var shown = new System.Collections.Generic.List<EnemyType> { Shown() };
            Assert.False(info.PreviousButton.gameObject.activeSelf);
            // Next is pressed until its button hides, at most 50 times. Previous must be visible
            // after every step.
            while (info.NextButton.gameObject.activeSelf && shown.Count < 50)
            {
                _world.Do("click CharactersInfoPopupView OnNextCharacterButtonClick");
                shown.Add(Shown());
                Assert.True(info.PreviousButton.gameObject.activeSelf);
            }
            // Compared sorted, so display order is free, but each enemy of episode 1 must appear
            // exactly once.
            Assert.Equal(GameServer.GameConfig.EpisodeEnemies(1).OrderBy(e => e), shown.OrderBy(e => e));

            _world.Do("click CharactersInfoPopupView OnPreviousCharacterButtonClick");
            // Previous goes back to the second-to-last enemy shown.
            Assert.Equal(shown[shown.Count - 2], Shown());
            Assert.True(info.NextButton.gameObject.activeSelf);
        }

        [Fact]
        public void TheIntroPlaysOnAFirstStartAndClosesToTheMapAndAVideoThatCannotPlayShowsTheError()
        {
            _world = GameWorld.Start("--tutorial-step 100");
            // Up to 600 steps of 0.1 s. ShowIntro is set in the first 30 steps once the game
            // instance exists, and the agreement and login popups are answered as a guest.
            for (int i = 0; i < 600 && Nav.Popup.ActivePopupView?.ContentType != ContentType.CinematicView; i++)
            {
                if (Game != null && i < 30)
                    Game.ShowIntro = true;
                if (Nav.Popup.ActivePopupView?.ContentType == ContentType.AgreementPopup)
                    _world.Do("click AgreementPopupView OnContinueButtonClick");
                if (Nav.Popup.ActivePopupView?.ContentType == ContentType.LoginPopup)
                    _world.Do("click LoginPopupView OnGuestButtonClick");
                Engine.Run(0.1f);
            }
            var cinematic = (Assets.Scripts.Views.Popups.CinematicPopupView)Nav.Popup.ActivePopupView;
            _world.Do("wait 15");
            // After 15 seconds of the intro the continue button is shown.
            Assert.True(cinematic.ContinueButton.gameObject.activeInHierarchy);
            _world.Do("click CinematicPopupView OnSkipButtonClick");
            _world.Do("wait 5");
            // Skipping leads to the map, where the daily reward is offered first.
            Assert.Equal(ContentType.Map, Nav.Panel.ActivePanelView?.ContentType);
            Assert.Equal(ContentType.DailyReward, Nav.Popup.ActivePopupView?.ContentType);
            _world.Do("click DailyRewardPopupView OnDailyRewardButtonClick");
            _world.Do("wait 3");

            // Where nothing answers
            Game.Config.cinematicsRootUrl = "http://localhost:1/cinematics";
            // The test cinematic cannot load from there, so an error popup shows.
            _world.Do("click CommonUIController OnTestCinematicButtonClick");
            _world.Do("wait 5");
            Assert.Equal(ContentType.ErrorPopup, Nav.Popup.ActivePopupView?.ContentType);
        }

        [Fact]
        public void ANewPlayerIsLedThroughTheFirstFightAndASecondStartResumesAtTheSavedStep()
        {
            // No arguments: the player starts at the first tutorial step.
            StartOnMap("");
            _world.Do("wait 3");
            var tutorial = Game.TutorialManager;
            Assert.Equal(TutorialSteps.FirstInformation, tutorial.CurrentTutorialStep);
            _world.Do("click View_Tutorial_Instructions OnContinueButtonClicked");
            _world.Do("wait 2");
            // Continuing the instructions saves FirstFight on the server.
            Assert.Equal((int)TutorialSteps.FirstFight, ServerUser.TutorialStep);

            // Before each click, the button about to be pressed is checked for the tutorial's
            // highlight.
            AssertMarked("MainMenuSmashButton");
            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("wait 2");
            AssertMarked("CampaignButton");
            _world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            _world.Do("wait 3");
            AssertMarked("LevelItem_1");
            _world.Do("click LevelItem_1 OnLevelItemClick");
            _world.Do("wait 3");
            _world.Do("click View_Tutorial_Popup ClosePopup");
            _world.Do("wait 3");
            // During the fight the marker sits on an enemy.
            Assert.NotNull(tutorial.TutorialMarkersView.ImageMarker.GetComponentInParent<StandardEnemyBehaviour>());
            // Enemies are smashed every half second, for at most 240 rounds, until the step moves
            // on.
            for (int i = 0; i < 240 && tutorial.CurrentTutorialStep == TutorialSteps.FirstFight; i++)
            {
                _world.SmashTheEnemies();
                _world.Do("wait 0.5");
            }
            _world.Do("wait 2");
            Assert.Equal(TutorialSteps.LearnSpell, tutorial.CurrentTutorialStep);
            Assert.Equal((int)TutorialSteps.LearnSpell, ServerUser.TutorialStep);

            _world.Restart();
            _world.StartOnMap();
            // A new start resumes at the step the server saved.
            Assert.Equal(TutorialSteps.LearnSpell, Game.TutorialManager.CurrentTutorialStep);
        }

        [Fact]
        public void AtLevelFourTheTutorialLeadsTheSpellsIntoTheSlotsAndSavesTheNextStep()
        {
            StartOnMap("--tutorial-step 2 --levels-passed 3");
            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            _world.Do("wait 3");
            _world.Do("click LevelItem_4 OnLevelItemClick");
            _world.Do("wait 3");
            // The marker moves in pairs: slot 2 to the left container, then slot 1 to the right,
            // then the play button.
            AssertMarked("SpellSlotItem2");
            AssertMarked("SpellContainer_Left");
            _world.Do("drag SpellSlotItem2 SpellContainer_Left");
            _world.Do("wait 1");
            AssertMarked("SpellSlotItem1");
            AssertMarked("SpellContainer_Right");
            _world.Do("drag SpellSlotItem1 SpellContainer_Right");
            _world.Do("wait 1");
            AssertMarked("PlayButton");
            _world.Do("click SpellSelectionPopupView ClosePopup");
            _world.Do("wait 3");
            _world.Do("click View_Tutorial_Popup ClosePopup");
            _world.Do("wait 2");
            _world.Do("click View_Tutorial_Popup ClosePopup");
            _world.Do("wait 2");

            // After the two tutorial popups close, UpgradeSpell is both current and saved.
            Assert.Equal(TutorialSteps.UpgradeSpell, Game.TutorialManager.CurrentTutorialStep);
            Assert.Equal((int)TutorialSteps.UpgradeSpell, ServerUser.TutorialStep);
        }

        [Fact]
        public void AfterLevelSixTheTutorialLeadsTheHealUpgradeThenTheLaterStepsEachSavedUntilItIsCompleted()
        {
            StartOnMap("--tutorial-step 3 --levels-passed 5");
            PlayTutorialLevel(6);
            AssertMarked("ButtonReturnToWorld");
            _world.Do("click VictoryPopupView OnWorldButtonClick");
            _world.Do("wait 3");
            // The daily reward popup on the map is claimed before the upgrade button is checked.
            _world.Do("click DailyRewardPopupView OnDailyRewardButtonClick");
            AssertMarked("MainMenuUpgradeButton");
            _world.Do("click CommonUIController OnUpgradeButtonClick");
            _world.Do("wait 1");
            AssertMarked("SpellsButton");
            _world.Do("click UpgradePopupView OnSpellsButtonClick");
            _world.Do("wait 1");
            var items = ((Assets.Scripts.Game.Views.SpellScreenView)Nav.Popup.ActivePopupView).SpellItemViewList;
            // The heal item is found by type. The command's index is 1-based, so heal at index 0
            // becomes "SpellItemView#1".
            int heal = items.FindIndex(item => item.SpellType == PlayerSpellTypes.Heal);
            Assert.True(items[heal].UpgradeButton.GetComponent<Canvas>()?.overrideSorting == true);
            _world.Do($"click SpellItemView#{heal + 1} OnUpgradeSpellButtonClick");
            _world.Do("wait 2");
            _world.Do("click ConfirmPopupView ClosePopup");
            _world.Do("wait 1");
            // The upgrade raises heal to level 2 and saves UnlockSpell.
            Assert.Equal(2, ServerUser.Spells[(int)PlayerSpellTypes.Heal].Level);
            Assert.Equal((int)TutorialSteps.UnlockSpell, ServerUser.TutorialStep);
            _world.Do("click SpellScreenView ClosePopup");
            _world.Do("click UpgradePopupView ClosePopup");

            var steps = new System.Collections.Generic.List<TutorialSteps>();
            // Records every step change from the static event. It is removed before the asserts,
            // so later steps are not added.
            Assets.Scripts.Tutorial.TutorialManager.TutorialStepChanged += steps.Add;
            for (int level = 7; level <= 10; level++)
            {
                PlayTutorialLevel(level);
                _world.Do("click VictoryPopupView OnWorldButtonClick");
                _world.Do("wait 3");
            }
            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("wait 2");
            _world.Do("click SurvivalModeUnlockedPopupView OnOkayButtonClicked");
            _world.Do("wait 1");
            AssertMarked("SurvivalButton");
            _world.Do("click GameTypeSelectionPopupView OnSurvivalButtonClick");
            _world.Do("wait 2");
            Assets.Scripts.Tutorial.TutorialManager.TutorialStepChanged -= steps.Add;
            // The six steps are reached in exactly this order over levels 7 to 10 and the survival
            // unlock.
            Assert.Equal(new[] { TutorialSteps.BewareTheHumans, TutorialSteps.PurchaseShield, TutorialSteps.UnlockSkill, TutorialSteps.BossFight,
                TutorialSteps.UnlockSurvival, TutorialSteps.UpgradeHomeBase }, steps);
            Assert.Equal((int)TutorialSteps.UpgradeHomeBase, ServerUser.TutorialStep);

            _world.Dispose();
            // A fresh world at step 10 with 14 levels passed resumes at UpgradeHomeBase. Level 15
            // then completes the tutorial and deactivates the manager.
            StartOnMap("--tutorial-step 10 --levels-passed 14");
            Assert.Equal(TutorialSteps.UpgradeHomeBase, Game.TutorialManager.CurrentTutorialStep);
            PlayTutorialLevel(15);
            _world.Do("click VictoryPopupView OnWorldButtonClick");
            _world.Do("wait 3");
            _world.Do("click View_Tutorial_Instructions OnContinueButtonClicked");
            _world.Do("wait 1");
            Assert.Equal((int)TutorialSteps.Completed, ServerUser.TutorialStep);
            Assert.False(Game.TutorialManager.gameObject.activeSelf);
        }

        // A level played from the map as a new player does: the tutorial's popups closed, the golden shield taken when it
        // is pointed at, the creatures smashed (never a civilian), the skill and the enraged boss tapped when pointed at.
        private void PlayTutorialLevel(int level)
        {
            // Loops at most 600 rounds of 0.4 s until Victory shows. Each round takes at most one
            // action, in priority order: close a tutorial popup, buy the lifted shield, answer
            // another popup, tap the skill, tap the boss. Smashing then runs in the same round.
            var tutorial = Game.TutorialManager;
            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            _world.Do("wait 3");
            _world.Do($"click LevelItem_{level} OnLevelItemClick");
            for (int i = 0; i < 600 && Nav.Popup.ActivePopupView?.ContentType != ContentType.Victory; i++)
            {
                string shown = _world.Do("look");
                bool pointed = tutorial.TutorialMarkersView.ImageMarker.gameObject.activeInHierarchy;
                if (tutorial.TutorialPopupView.gameObject.activeInHierarchy)
                    _world.Do("click View_Tutorial_Popup ClosePopup");
                else if (shown.Contains("lifts ShieldItemView3"))
                    _world.Do("click ShieldItemView3 BuyButtonClick");
                else if (Nav.Popup.ActivePopupView is Assets.Scripts.Navigation.Models.PopupView popup && tutorial.CurrentTutorialStep != TutorialSteps.PurchaseShield)
                    _world.Do(popup is Assets.Scripts.Views.Popups.ShieldPopupView ? "click ShieldPopupView OnContinueButtonClick"
                        : popup is Assets.Scripts.Views.Popups.AchievementPopupView ? "click AchievementPopupView OnOkeyButtonPressed"
                        : "click " + popup.GetType().Name + " ClosePopup");
                else if (pointed && tutorial.CurrentTutorialStep == TutorialSteps.UnlockSkill)
                    _world.Do("tap ButtonObject");
                else if (pointed && tutorial.CurrentTutorialStep == TutorialSteps.BossFight)
                    PouSmashPlayer.Program.Tap(Game.GamePanelView.SpawnedBoss.transform.position);
                // Once the boss is there, the tutorial's player leaves the creatures to the base until it has fought the boss.
                if (tutorial.CurrentTutorialStep != TutorialSteps.BossFight || Game.GamePanelView.SpawnedBoss == null)
                    _world.SmashTheEnemies();
                _world.Do("wait 0.4");
            }
            _world.Do("wait 3");
            // An achievement of the level shows over the victory.
            if (Nav.Popup.ActivePopupView?.ContentType == ContentType.AchievementPopup)
                _world.Do("click AchievementPopupView OnOkeyButtonPressed");
            _world.Do("wait 1");
        }

        // The tutorial's marker is shown and the object is lifted above its dark background.
        private static void AssertMarked(string name)
        {
            // A missing Canvas gives null, which compares as false, so the assertion fails with
            // the object's name instead of throwing.
            Assert.True(GameObject.Find(name).GetComponent<Canvas>()?.overrideSorting == true, name + " is not highlighted");
            Assert.True(Game.TutorialManager.TutorialMarkersView.ImageMarker.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheChakraButtonsTurnTheIslandToTheirEpisode()
        {
            StartOnMap("--tutorial-step 100 --levels-passed 80");
            _world.Do("click SecondChakraButton EpisodeButtonClick");
            _world.Do("wait 1");
            // The second chakra turns the island by one AnglePerEpisode around z; the first turns
            // it back to zero.
            Assert.Equal(Quaternion.Euler(0f, 0f, Game.IslandMapController.AnglePerEpisode), Game.IslandMapController.Island.rotation);
            Assert.Equal(EpisodeTypes.SecondChakra, Game.MapPanelView.SelectedEpisodeType);

            _world.Do("click FirstChakraButton EpisodeButtonClick");
            _world.Do("wait 1");
            Assert.Equal(Quaternion.Euler(0f, 0f, 0f), Game.IslandMapController.Island.rotation);
            Assert.Equal(EpisodeTypes.FirstChakra, Game.EpisodeController.CurrentEpisode);
        }

        [Fact]
        public void ALockedChakraCannotBePressedAndANewlyReachedOneShowsItsLockOpeningOnce()
        {
            StartOnMap("--tutorial-step 100 --levels-passed 40");
            // With 40 levels passed, both later chakra buttons start disabled.
            Assert.Contains("SecondChakraButton (disabled), ThirdChakraButton (disabled)", _world.Do("look"));
            // Tapping the locked third button leaves the selection on the first chakra, and the
            // second button shows its lock.
            _world.Do("tap ThirdChakraButton");
            _world.Do("wait 2");
            Assert.Contains("SecondChakraButton (disabled) (lock shown)", _world.Do("look"));
            Assert.Equal(EpisodeTypes.FirstChakra, Game.MapPanelView.SelectedEpisodeType);

            _world.Do("wait 4");
            // After the lock has been shown for a while, the second button is enabled and selects
            // its episode.
            _world.Do("tap SecondChakraButton");
            Assert.Equal(EpisodeTypes.SecondChakra, Game.MapPanelView.SelectedEpisodeType);
            Assert.Contains("SecondChakraButton, ThirdChakraButton (disabled)", _world.Do("look"));

            NextSession();
            _world.Do("wait 3");
            // In the next session the second button is enabled and no lock is shown again.
            Assert.Contains("SecondChakraButton, ThirdChakraButton (disabled)", _world.Do("look"));
        }

        private void NextSession()
        {
            // A restart followed by the map, as a new launch that keeps what the game saved.
            _world.Restart();
            _world.StartOnMap();
        }

        // What the game logs during a command
        private string Logged(string command)
        {
            var log = new System.IO.StringWriter();
            System.IO.TextWriter stdout = Console.Out;
            // Console.Out is swapped for the command only, and restored in finally even if the
            // command throws.
            Console.SetOut(log);
            try
            {
                _world.Do(command);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return log.ToString();
        }
    }
}
