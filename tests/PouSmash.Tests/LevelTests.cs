/*
 * Drives levels through xunit facts against a live GameWorld. Each test instance starts the world
 * with the tutorial-step argument and moves to the map in the constructor. It also subscribes to
 * the static LevelController.LevelCompleted event, whose handler records each level end into the
 * result, civilian and health fields. Tests open a level with OpenLevel, advance simulated time
 * with Engine.Run, tap enemies at their positions, and then assert on what the handler recorded.
 * Dispose removes the handler before disposing the world, because a static event keeps every
 * subscribed instance's handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // The rules a level rests on, played through the real classes: the Game scene as the start program builds it,
    // its server stand-in, a logged-in user whose tutorial is finished, level 1 of episode 1 opened from the map.
    public class LevelTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the world exists when the
        /// constructor calls StartOnMap.
        /// </summary>
        private readonly GameWorld _world = GameWorld.Start("--tutorial-step 100");
        /// <summary>
        /// The two lists grow together, one entry per LevelCompleted. Tests compare them to
        /// one-element arrays, so a second completion fails the assertion.
        /// </summary>
        private readonly List<LevelResults> _results = new List<LevelResults>();
        private readonly List<bool> _civilianSmashed = new List<bool>();
        /// <summary>
        /// -1 stays until a completion reports the base health.
        /// </summary>
        private int _healthAtEnd = -1;

        /// <summary>
        /// Read from the singleton on each access, so it follows whatever instance the running
        /// world holds.
        /// </summary>
        private static GamePanelView Game => Assets.Scripts.PouSmash.Instance.GamePanelView;

        public LevelTests()
        {
            _world.StartOnMap();
            LevelController.LevelCompleted += OnLevelCompleted;
        }

        public void Dispose()
        {
            LevelController.LevelCompleted -= OnLevelCompleted;
            _world.Dispose();
        }

        [Fact]
        public void TheBaseHealthReachingZeroLosesTheLevel()
        {
            foreach (var enemy in Assets.Scripts.PouSmash.Instance.Enemies.Values)
            {
                // Set on the enemy definitions before the level opens, so any hit that reaches the
                // base takes it to zero.
                enemy.EnemyHitPower = 1000;
            }
            OpenLevel(1);

            // No taps are made, so the enemies reach the base unhindered.
            PlayUntilTheLevelEnds();

            Assert.Equal(new[] { LevelResults.Failed }, _results);
            Assert.Equal(0, _healthAtEnd);
            Assert.False(Game.IsWin);
        }

        [Fact]
        public void ASmashTakes100HealthAndKillsAtZero()
        {
            OpenLevel(1);
            StandardEnemyBehaviour enemy = _world.WaitForEnemy(e => !e.IsActuallyFriend);
            // With 200 health and 100 taken per smash, the first tap leaves 100 and the second
            // reaches 0. SetEnemyFeatures is called so the behaviour takes up the changed health.
            enemy.Enemy.EnemyHealth = 200;
            enemy.SetEnemyFeatures();

            Tap(enemy);
            Assert.False(enemy.IsDead);

            Tap(enemy);
            Assert.True(enemy.IsDead);
        }

        [Fact]
        public void SmashingACivilianFailsTheLevel()
        {
            OpenLevel(1);
            // Waiting for any enemy makes the wave running before a civilian is added outside it.
            _world.WaitForEnemy(e => true);
            Game.WaveManager.CreateEnemyOutOfWave(EnemyType.Civilian1, EpisodeTypes.FirstChakra, DirectionTypes.Down,
                Game.WaveManager.SpawnPoses[2].position, Game.EnemySpawnContainer);
            StandardEnemyBehaviour civilian = _world.WaitForEnemy(e => e.IsActuallyFriend);

            Tap(civilian);
            Engine.Run(5f);

            Assert.Equal(new[] { LevelResults.Failed }, _results);
            Assert.Equal(new[] { true }, _civilianSmashed);
            Assert.True(Game.IsCivilianClicked);
        }

        [Fact]
        public void AContinueAfterTheWavesLastEnemyBroughtTheBaseDownResumesWithThatEnemy()
        {
            // Level 2's second wave ends with a stone thrower walking straight down: the others smashed, its stones
            // bring the base down.
            OpenLevel(2);
            // At most 600 steps of half a second (300 simulated seconds), so a level that never
            // ends fails the assertion instead of hanging.
            for (int i = 0; i < 600 && _results.Count == 0; i++)
            {
                // ToList takes a snapshot, so the loop does not enumerate the live dictionary
                // while taps act on its enemies.
                foreach (StandardEnemyBehaviour enemy in Game.SpawnedEnemiesDict.Values.Where(e => !e.IsDead).ToList())
                {
                    // In wave 1 every enemy is smashed. In later waves only indices 0 to 2 are,
                    // and a thrower at index 3 or above gets missile power high enough to end the
                    // level.
                    if (Game.WaveManager.CurrentWaveNumber == 1 || enemy.EnemyIndex < 3)
                        Tap(enemy);
                    else if (enemy is Assets.Scripts.Game.CharacterBehaviours.Obsadex.StandardThrowerBehaviour thrower)
                        thrower.MissilePower = 1000;
                }
                Engine.Run(0.5f);
            }
            Assert.Equal(new[] { LevelResults.Failed }, _results);

            // The wait lets the game-over popup appear before its chi resume button is clicked.
            _world.Do("wait 2");
            _world.Do("click GameOverPopupView OnResumeByUsingChi");
            _world.WaitFor(() => GamePanelView.CurrentGameState == GameStates.InGame, 10f);
            StandardEnemyBehaviour resumed = _world.WaitForEnemy(e => !e.IsActuallyFriend, 10f);
            // Resuming stays on wave 2, and the first enemy that comes back is the stone thrower.
            Assert.Equal(2, Game.WaveManager.CurrentWaveNumber);
            Assert.Equal(EnemyType.StoneThrowerObsadex, resumed.EnemyType);
        }

        // Opens the level as a map pin does and lets the level-start popups close.
        private static void OpenLevel(int levelId)
        {
            var pouSmash = Assets.Scripts.PouSmash.Instance;
            GamePanelView.CurrentGameType = GameTypes.Story;
            pouSmash.GetEpisodeEnemies();
            // The level is looked up by id in Levels, so levelId must be a key there.
            pouSmash.LevelController.CurrentLevel = pouSmash.Levels[levelId];
            pouSmash.LevelController.OpenLevel(false);
            Engine.Run(1f);

            // Up to five one-second rounds close whichever popup is active until the state reaches
            // InGame; the assert below fails if it never does.
            for (int i = 0; i < 5 && GamePanelView.CurrentGameState != GameStates.InGame; i++)
            {
                if (Nav.Popup.ActivePopupView != null)
                {
                    Nav.Popup.Close(Nav.Popup.ActivePopupView.ContentType);
                }
                Engine.Run(1f);
            }

            Assert.Equal(GameStates.InGame, GamePanelView.CurrentGameState);
        }

        private void PlayUntilTheLevelEnds()
        {
            // At most 1200 half-second steps (600 simulated seconds), stopping as soon as a result
            // is recorded.
            for (int i = 0; i < 1200 && _results.Count == 0; i++)
            {
                Engine.Run(0.5f);
            }
        }

        private static void Tap(StandardEnemyBehaviour enemy)
        {
            // Taps at the enemy's transform position through the player program.
            PouSmashPlayer.Program.Tap(enemy.transform.position);
        }

        private void OnLevelCompleted(LevelResults result, EpisodeTypes episode, int levelId, int stars, int reward, int health, float duration, bool civilianSmashed)
        {
            _results.Add(result);
            _civilianSmashed.Add(civilianSmashed);
            _healthAtEnd = health;
        }
    }
}
