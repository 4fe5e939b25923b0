using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // Bosses, mini-bosses, bonus levels and survival, played from the map as a user does.
    public class BossSurvivalTests : IDisposable
    {
        private readonly List<(LevelResults Result, int LevelId)> _completed = new List<(LevelResults, int)>();
        private readonly List<int> _started = new List<int>();

        private static GamePanelView Game => Assets.Scripts.PouSmash.Instance.GamePanelView;

        public BossSurvivalTests()
        {
            LevelController.LevelStarted += OnLevelStarted;
            LevelController.LevelCompleted += OnLevelCompleted;
        }

        public void Dispose()
        {
            LevelController.LevelStarted -= OnLevelStarted;
            LevelController.LevelCompleted -= OnLevelCompleted;
        }

        [Fact]
        public void ABossLevelIsWonByClearingTheOtherEnemiesThenTheBossIsDefeated()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 39");
            world.StartOnMap();
            Play(world, "click LevelItem_40 OnLevelItemClick");
            StandardBossBehaviour boss = Game.SpawnedBoss;
            int interrupts = 0;
            bool skipped = false;
            boss.InterruptCompleted += () => interrupts++;

            for (int i = 0; i < 600 && Nav.Popup.Definitions[ContentType.Victory].gameObject.activeSelf == false; i++)
            {
                if (_completed.Count == 0)
                {
                    SmashEnemies();
                    Tap(boss.transform.position);
                }
                if (Nav.Popup.ActivePopupView?.ContentType == ContentType.Cinematic && !skipped) // the boss's defeat, then the victory
                {
                    skipped = true;
                    world.Do("click CinematicPopupView OnSkipButtonClick");
                }
                Engine.Run(0.5f);
            }

            Assert.IsType<AniBossBehaviour>(boss);
            Assert.True(interrupts > 0);
            Assert.Equal(new[] { (LevelResults.Succeeded, 40) }, _completed);
            Assert.True(Nav.Popup.Definitions[ContentType.Victory].gameObject.activeSelf);
            Assert.True(world.Server.Users.All.Single().Stars[40] > 0);
        }

        [Fact]
        public void AMiniBossShowsItsHealthBarAndTakesThreeSmashes()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 38");
            world.StartOnMap();
            Play(world, "click LevelItem_39 OnLevelItemClick");

            StandardEnemyBehaviour miniBoss = null;
            for (int i = 0; i < 600 && miniBoss == null; i++)
            {
                SmashEnemies(e => !e.IsMiniBoss);
                Engine.Run(0.5f);
                miniBoss = Game.SpawnedEnemiesDict.Values.FirstOrDefault(e => e.IsMiniBoss && e.gameObject.activeInHierarchy);
            }
            MiniBossBar bar = miniBoss.GetComponentInChildren<MiniBossBar>();
            Assert.True(bar.gameObject.activeInHierarchy);

            Tap(miniBoss.transform.position);
            Engine.Run(1f);
            Assert.False(miniBoss.IsDead);
            Assert.True(bar.MiniBossHitPointsImage.fillAmount < 1f);

            Tap(miniBoss.transform.position);
            Assert.False(miniBoss.IsDead);
            Tap(miniBoss.transform.position);
            Assert.True(miniBoss.IsDead);
        }

        [Fact]
        public void ABonusLevelFromItsPinIsReportedThroughTheBonusLevelRequests()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 45");
            world.StartOnMap();
            Play(world, "click LevelItem_Bonus OnLevelItemClick");

            for (int i = 0; i < 600 && _completed.Count == 0; i++)
            {
                SmashEnemies();
                Engine.Run(0.5f);
            }

            Assert.Equal(new[] { 502 }, _started);
            Assert.Equal(new[] { (LevelResults.Succeeded, 502) }, _completed);
            Assert.False(world.Server.Users.All.Single().Stars.ContainsKey(502));
        }

        [Fact]
        public void SurvivalEndsWhenTheBaseFallsWithScoreNewHighScoreAndTheServersRewardAndRestartsFromZero()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 10");
            world.StartOnMap();
            world.Do("click CommonUIController OnSmashButtonClick");
            world.Do("wait 2");
            Play(world, "click GameTypeSelectionPopupView OnSurvivalButtonClick");
            SurvivalManager survival = Game.SurvivalManager;

            for (int i = 0; i < 600 && Nav.Popup.ActivePopupView?.ContentType != ContentType.SurivalEndingPopup; i++)
            {
                if (survival.Score < 20)
                {
                    SmashEnemies();
                }
                Engine.Run(0.5f);
            }
            Engine.Run(2f);

            var ending = (SurvivalEndingPopupView)Nav.Popup.ActivePopupView;
            int score = survival.Score;
            Assert.True(score >= 20);
            Assert.True(survival.IsHighScore);
            Assert.Equal(score, world.Server.Users.All.Single().Survival[1].HighScore);
            Assert.Equal("SCORE: " + score, ending.NewRecord_ScoreText.text);
            Assert.Equal("x" + score / GameServer.GameConfig.SurvivalPointsPerChi, ending.NewRecord_ChiRewardFromEnemiesAmount.text);

            Play(world, "click SurvivalEndingPopupView OnRestartButtonClick");
            Assert.Equal(0, survival.Score);
            Assert.Equal(1, survival.WaveNo);
        }

        // A command that opens a level (from the map, the campaign's episode map first), then the level-start popups closed.
        private static void Play(GameWorld world, string command)
        {
            if (command.Contains("LevelItem"))
            {
                world.Do("click CommonUIController OnSmashButtonClick");
                world.Do("wait 2");
                world.Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
                world.Do("wait 3");
            }
            world.Do(command);
            world.Do("wait 3");
            for (int i = 0; i < 10 && GamePanelView.CurrentGameState != GameStates.InGame; i++)
            {
                if (Nav.Popup.ActivePopupView != null)
                {
                    Nav.Popup.Close(Nav.Popup.ActivePopupView.ContentType);
                }
                Engine.Run(1f);
            }
            Assert.Equal(GameStates.InGame, GamePanelView.CurrentGameState);
        }

        private static void SmashEnemies(Func<StandardEnemyBehaviour, bool> which = null)
        {
            foreach (StandardEnemyBehaviour enemy in Game.SpawnedEnemiesDict.Values
                .Where(e => e.gameObject.activeInHierarchy && !e.IsActuallyFriend && !e.IsDead && (which == null || which(e))).ToList())
            {
                Tap(enemy.transform.position);
            }
        }

        // A touch there: down for a frame, lifted the next, as the start program's tap does (not where it would smash a civilian).
        private static void Tap(Vector2 position)
        {
            if (Game.SpawnedEnemiesDict.Values.Any(e => e.IsActuallyFriend && e.gameObject.activeInHierarchy && Vector2.Distance(e.transform.position, position) < 0.8f))
            {
                return;
            }
            PouSmashPlayer.Program.Tap(position);
        }

        private void OnLevelStarted(EpisodeTypes episode, int levelId) => _started.Add(levelId);

        private void OnLevelCompleted(LevelResults result, EpisodeTypes episode, int levelId, int stars, int reward, int health, float duration, bool civilianSmashed) =>
            _completed.Add((result, levelId));
    }
}
