/*
 * Plays the first story level from the map through user commands. It checks the way in, the end
 * screens and their buttons, pausing and multi-kills. The constructor starts a world on the map
 * and subscribes to the static level-completed and wave-started events, which record each result
 * and wave number; Dispose unsubscribes them before tearing the world down. PlayLevel1 clicks
 * through the Smash button, the campaign map, the first pin and the shield and spell popups until
 * the game is in play. The tests then tap, wait and click, and compare the client, its controllers
 * and the server user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Behaviours;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // A story level played from the map as a user plays it, with the start program's commands: what LevelTests'
    // rules leave out (the way in, the end screens and their buttons, continuing, pausing, multi-kills and loot).
    public class StoryLevelTests : IDisposable
    {
        private readonly GameWorld _world = GameWorld.Start("--tutorial-step 100");
        /// <summary>
        /// One entry per LevelCompleted call; the tests expect exactly one result per level played.
        /// </summary>
        private readonly List<LevelResults> _results = new List<LevelResults>();
        private readonly List<int> _wavesStarted = new List<int>();

        private static Assets.Scripts.PouSmash PouSmash => Assets.Scripts.PouSmash.Instance;
        private static GamePanelView Game => PouSmash.GamePanelView;
        private GameServer.User User => _world.Server.Users.All.Single();

        public StoryLevelTests()
        {
            _world.StartOnMap();
            LevelController.LevelCompleted += OnLevelCompleted;
            Assets.Scripts.Game.Manager.WaveManager.WaveStarted += OnWaveStarted;
        }

        public void Dispose()
        {
            LevelController.LevelCompleted -= OnLevelCompleted;
            Assets.Scripts.Game.Manager.WaveManager.WaveStarted -= OnWaveStarted;
            _world.Dispose();
        }

        [Fact]
        public void TheCampaignPinShowsTheShieldAndSpellPopupsThenTheLevelsWavesWalkDown()
        {
            _world.Do("click CommonUIController OnSmashButtonClick");
            WaitFor(() => IsOpen(ContentType.GameTypeSelectionPopup));
            _world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            WaitFor(() => _world.Do("look").Contains("LevelItem_1"));
            // A pin not reached yet is locked: shown disabled, and pressing it starts nothing.
            Assert.Contains("LevelItem_5 (disabled)", _world.Do("look"));
            // Clicking a locked pin answers with the disabled message instead of opening the
            // level.
            Assert.Contains("LevelItem_5 is disabled", _world.Do("click LevelItem_5 OnLevelItemClick"));
            _world.Do("click LevelItem_1 OnLevelItemClick");

            WaitFor(() => IsOpen(ContentType.PowerUps));
            _world.Do("click ShieldPopupView OnContinueButtonClick");
            WaitFor(() => IsOpen(ContentType.LoseParams));
            // The spell selection is open but the game has not started: the state is BeforeGame
            // until the popup is closed.
            Assert.Equal(GameStates.BeforeGame, GamePanelView.CurrentGameState);
            _world.Do("click SpellSelectionPopupView ClosePopup");

            StandardEnemyBehaviour enemy = WaitForEnemy();
            Assert.Equal(GameStates.InGame, GamePanelView.CurrentGameState);
            // The server records level 1 as last played, and the enemy's type must be among the
            // first wave's enemies.
            Assert.Equal(1, User.LastPlayedLevelId);
            Assert.Contains((int)enemy.EnemyType, PouSmash.LevelWaves[1].Values.First().waveEnemies.Select(e => e.eid));
            float y = enemy.transform.position.y;
            _world.Do("wait 1");
            // The enemy moved more than half a unit down in one second; the look output becomes
            // the failure message.
            Assert.True(enemy.transform.position.y < y - 0.5f, _world.Do("look"));
        }

        [Fact]
        public void AWonLevelShowsStarsAndChiTheServerKeepsThemAndNextStartsLevel2()
        {
            PlayLevel1();
            // Taps enemies every half second, up to 200 times (100 s of game time), until a level
            // result arrives.
            for (int i = 0; i < 200 && _results.Count == 0; i++)
            {
                _world.Do("tap StandardEnemyBehaviour");
                _world.Do("wait 0.5");
            }
            // Waiting for the victory screen to show the enemy chi makes sure the end screen is
            // filled before the asserts.
            WaitFor(() => _world.Do("look").Contains("ChiRewardEnemiesText=x" + PouSmash.ChiEnergyController.GainedChiEnergyFromEnemies));

            Assert.Equal(new[] { LevelResults.Succeeded }, _results);
            // Every wave of level 1 started once, in order, from 1 to the wave count.
            Assert.Equal(Enumerable.Range(1, PouSmash.LevelWaves[1].Count), _wavesStarted);
            Assert.True(PouSmash.ChiEnergyController.GainedChiEnergyFromEnemies > 0);
            Assert.Equal(3, User.Stars[1]);
            Assert.Equal(3, PouSmash.FinishLevelData.levelRewards.levelStarCount);
            int chiBefore = PouSmash.UserData.UserCurrency.chiEnergy;

            _world.Do("click VictoryPopupView OnNextLevelButtonClick");
            WaitFor(() => IsOpen(ContentType.PowerUps));

            Assert.Equal(2, PouSmash.LevelController.CurrentLevel.id);
            // After Next, the server has no chi waiting, and the client's chi grew and equals the
            // server's.
            Assert.Equal(0, User.WaitingChi);
            Assert.True(PouSmash.UserData.UserCurrency.chiEnergy > chiBefore);
            Assert.Equal(User.Chi, PouSmash.UserData.UserCurrency.chiEnergy);
        }

        [Fact]
        public void ContinuingWithChiAfterADefeatPaysAndResumesTheLostWave()
        {
            PlayLevel1();
            // Nothing is tapped, so the level is lost; up to 120 s are allowed for it.
            WaitFor(() => IsOpen(ContentType.GameOver), 120);
            int lostWave = _wavesStarted.Last();
            int chi = User.Chi;
            // The enemies and stones that reached the base were not smashed: no kill achievement counts them.
            Assert.All(PouSmash.Achievements.OfType<Assets.Scripts.DTOs.KillAchievement>(), a => Assert.Equal(0, a.CurrentProgress));

            _world.Do("wait 2");
            // With no server nothing is paid, and the world button shows again.
            _world.StopServer();
            _world.Do("click GameOverPopupView OnResumeByUsingChi");
            _world.Do("wait 1");
            Assert.Contains("buttons: WorldButton,", _world.Do("look"));
            _world.StartServer();
            _world.Do("click GameOverPopupView OnResumeByUsingChi");
            WaitFor(() => GamePanelView.CurrentGameState == GameStates.InGame);

            // The cost is the first continue price of the first chakra, and chi drops by exactly
            // that on the server and in the controller.
            int cost = PouSmash.PayAndContinueAmounts[EpisodeTypes.FirstChakra][0].cost;
            Assert.Equal(chi - cost, User.Chi);
            Assert.Equal(chi - cost, PouSmash.ChiEnergyController.CurrentChiEnergyAmount);
            Assert.True(lostWave > 1);
            // Play resumes at the wave that was lost, which is beyond wave 1.
            Assert.Equal(lostWave, Game.WaveManager.CurrentWaveNumber);
        }

        [Fact]
        public void PauseStopsTheEnemiesResumeCountsDownAndRestartFailsTheLevel()
        {
            PlayLevel1();
            StandardEnemyBehaviour enemy = WaitForEnemy();
            _world.Do("click CommonUIController OnPauseButtonClick");
            WaitFor(() => Game.IsGamePaused);
            Vector3 paused = enemy.transform.position;
            _world.Do("wait 3");
            // Three seconds of pause leave the enemy exactly where it was.
            Assert.Equal(paused, enemy.transform.position);

            _world.Do("click PausePopupView OnResumeButtonClick");
            _world.Do("wait 0.5");
            // Half a second after Resume the game is still paused, because the countdown runs
            // first.
            Assert.True(Game.IsGamePaused);
            WaitFor(() => !Game.IsGamePaused);
            _world.Do("wait 1");
            Assert.NotEqual(paused, enemy.transform.position);

            _world.Do("click CommonUIController OnPauseButtonClick");
            WaitFor(() => Game.IsGamePaused);
            _world.Do("click PausePopupView OnRestartButtonClick");
            WaitFor(() => IsOpen(ContentType.PowerUps));
            // Restart ends the level as failed and goes back to the shield popup.
            Assert.Equal(new[] { LevelResults.Failed }, _results);
        }

        [Fact]
        public void ThePauseMenusWorldButtonFailsTheLevelOnceAndOpensTheIslandMap()
        {
            // Counts the events recorded before this test so that only later events are compared.
            int analytics = GameAnalyticsSDK.GameAnalytics.Recorded.Count;
            PlayLevel1();
            WaitForEnemy();
            _world.Do("click CommonUIController OnPauseButtonClick");
            WaitFor(() => Game.IsGamePaused);
            _world.Do("click PausePopupView OnWorldButtonClick");
            WaitFor(() => Nav.Panel.ActivePanelView?.ContentType == ContentType.Map && PouSmash.MapPanelView.IslandMapController.gameObject.activeInHierarchy);
            _world.Do("wait 2");

            Assert.Equal(new[] { LevelResults.Failed }, _results);
            // The level's start and its end are one progression for the analytics.
            Assert.Equal(new[] { $"NewProgressionEvent Start {EpisodeTypes.FirstChakra} 1", $"NewProgressionEvent Fail {EpisodeTypes.FirstChakra} 1" },
                GameAnalyticsSDK.GameAnalytics.Recorded.Skip(analytics).Where(e => e.StartsWith("NewProgressionEvent")));
        }

        [Fact]
        public void TwoEnemiesSmashedAtOnceShowDoubleKillWithMoreChiAndTheirLootGivesChiOrASpell()
        {
            PlayLevel1();
            StandardEnemyBehaviour first = WaitForEnemy();
            StandardEnemyBehaviour second = WaitForEnemy(e => e != first);
            // Stacking the second enemy on the first lets one tap hit both; a DropChance of 100 on
            // one and 0 on the other leads the test to expect a single droppable.
            second.transform.position = first.transform.position;
            first.DropChance = 100;
            second.DropChance = 0;
            int spells = PouSmash.UserData.UserSpells.Values.Sum(s => s.amount);

            // The new name gives the tap a target that no other object shares.
            first.name = "TwoEnemiesHere";
            _world.Do("tap TwoEnemiesHere");

            Assert.True(first.IsDead && second.IsDead);
            Assert.Contains("DOUBLE KILL", _world.Do("look"));
            // A double kill pays each enemy's chi times 1.2, rounded separately: 5 and 8 give 6 +
            // 10 = 16.
            int expected = (int)Math.Round(first.Enemy.EnemyChiAmount * 1.2f) + (int)Math.Round(second.Enemy.EnemyChiAmount * 1.2f);
            Assert.Equal(expected, PouSmash.ChiEnergyController.GainedChiEnergyFromEnemies);

            BaseDroppableBehaviour loot = Assert.Single(Game.SpawnedDroppables);
            _world.Do("tap " + loot.name);
            Assert.Empty(Game.SpawnedDroppables);
            // The loot gave either its chi amount as bonus chi or one more spell.
            Assert.True(PouSmash.ChiEnergyController.GainedChiEnergyFromBonus == loot.ChiAmount
                || PouSmash.UserData.UserSpells.Values.Sum(s => s.amount) == spells + 1);
        }

        // From the map to play: the campaign's first pin, the shield and spell popups closed.
        private void PlayLevel1()
        {
            _world.Do("click CommonUIController OnSmashButtonClick");
            _world.Do("wait 1");
            _world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            _world.Do("wait 2");
            _world.Do("click LevelItem_1 OnLevelItemClick");
            WaitFor(() => IsOpen(ContentType.PowerUps));
            _world.Do("click ShieldPopupView OnContinueButtonClick");
            WaitFor(() => IsOpen(ContentType.LoseParams));
            _world.Do("click SpellSelectionPopupView ClosePopup");
            WaitFor(() => GamePanelView.CurrentGameState == GameStates.InGame);
        }

        private static bool IsOpen(ContentType type) =>
            Nav.Popup.ActivePopupView is ContentBase popup && popup.ContentType == type && popup.gameObject.activeInHierarchy;

        // A story level's steps come within half a minute of game time.
        private void WaitFor(Func<bool> condition, float seconds = 30f) => _world.WaitFor(condition, seconds);

        private StandardEnemyBehaviour WaitForEnemy(Func<StandardEnemyBehaviour, bool> match = null) =>
            _world.WaitForEnemy(e => !e.IsActuallyFriend && (match == null || match(e)), 30f);

        private void OnLevelCompleted(LevelResults result, EpisodeTypes episode, int levelId, int stars, int reward, int health, float duration, bool civilianSmashed)
        {
            _results.Add(result);
        }

        private void OnWaveStarted(int waveNo)
        {
            _wavesStarted.Add(waveNo);
        }
    }
}
