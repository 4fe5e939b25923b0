/*
 * Tests that play bosses, mini-bosses, a bonus level and survival through GameWorld the way a user
 * would: they start on the map, click through popups, step the engine in fixed slices and tap
 * enemies where they stand. Each instance records level starts and completions from the static
 * LevelController events into its own lists, and the tests compare those lists with what they
 * expect. SmashEnemies and Tap share the game panel's spawned-enemy dictionary, and Tap holds back
 * from spots near a visible friend. Most loops stop after a set number of steps and then assert,
 * so a stuck game fails the test instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Behaviours;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Navigation;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // Bosses, mini-bosses, bonus levels and survival, played from the map as a user does.
    public class BossSurvivalTests : IDisposable
    {
        /// <summary>
        /// One entry per LevelCompleted event, in order. Tests compare the whole list, so a second
        /// completion event would fail their Equal checks. The boss test also stops tapping once
        /// this list is no longer empty.
        /// </summary>
        private readonly List<(LevelResults Result, int LevelId)> _completed = new List<(LevelResults, int)>();
        /// <summary>
        /// Level ids from LevelStarted, in order. The bonus test expects exactly one entry, 501.
        /// </summary>
        private readonly List<int> _started = new List<int>();

        /// <summary>
        /// This is read again on every access, so after GameWorld.Start replaces the game instance
        /// it returns the new game's panel.
        /// </summary>
        private static GamePanelView Game => Assets.Scripts.PouSmash.Instance.GamePanelView;

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards. Each test
        /// therefore gets fresh lists, and Dispose removes these handlers from the static events so
        /// they stop recording once the test ends.
        /// </summary>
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
            // With 39 levels marked as passed, the pin LevelItem_40 is the next playable level.
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 39");
            world.StartOnMap();
            world.PlayFromMap("LevelItem_40");
            StandardBossBehaviour boss = Game.SpawnedBoss;
            int interrupts = 0;
            bool skipped = false;
            boss.InterruptCompleted += () => interrupts++;

            // The loop runs at most 600 steps of 0.5 s, which is 300 s of game time. It ends early
            // once the victory popup's object is active.
            for (int i = 0; i < 600 && Nav.Popup.Definitions[ContentType.Victory].gameObject.activeSelf == false; i++)
            {
                // Tapping stops once the completion event is recorded, so the rest of the loop
                // only waits for the cinematic and the victory popup.
                if (_completed.Count == 0)
                {
                    SmashEnemies();
                    Tap(boss.transform.position);
                }
                if (Nav.Popup.ActivePopupView?.ContentType == ContentType.Cinematic && !skipped) // the boss's defeat, then the victory
                {
                    // The flag is set before the click, so the cinematic is skipped once even if
                    // its popup stays active across several steps.
                    skipped = true;
                    world.Do("click CinematicPopupView OnSkipButtonClick");
                }
                Engine.Run(0.5f);
            }

            // The type is checked after play because SpawnedBoss is declared as
            // StandardBossBehaviour.
            Assert.IsType<AniBossBehaviour>(boss);
            Assert.True(interrupts > 0);
            Assert.Equal(new[] { (LevelResults.Succeeded, 40) }, _completed);
            Assert.True(Nav.Popup.Definitions[ContentType.Victory].gameObject.activeSelf);
            // The stars are read from the user record that the in-process server kept, and Single
            // also asserts that exactly one user exists.
            Assert.True(world.Server.Users.All.Single().Stars[40] > 0);

            // The victory after the boss's cinematic leads back to the map, where the next chakra is open.
            Assert.True(skipped);
            world.Do("click VictoryPopupView OnWorldButtonClick");
            world.Do("wait 5");
            Assert.Equal(ContentType.Map, Nav.Panel.ActivePanelView.ContentType);
            Assert.Contains("SecondChakraButton, ThirdChakraButton (disabled)", world.Do("look"));
        }

        [Fact]
        public void AniComesFirstInLevelTensSecondWaveAndTheWavesEnemiesStillComeAtTheirOwnSpawnPoints()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 9");
            world.StartOnMap();
            var spawned = new List<StandardEnemyBehaviour>();
            Action<BaseEnemyBehaviour> onSpawned = e => spawned.Add((StandardEnemyBehaviour)e);
            // This is a static event, so the handler is removed in finally and cannot keep adding
            // to this list in later tests, even when WaitFor fails.
            Assets.Scripts.Game.Manager.WaveManager.EnemyInstantiated += onSpawned;
            try
            {
                world.PlayFromMap("LevelItem_10");
                // Enemies are smashed until the boss appears, for at most 600 half-second steps.
                for (int i = 0; i < 600 && Game.SpawnedBoss == null; i++)
                {
                    SmashEnemies();
                    Engine.Run(0.5f);
                }
                // Clearing the list here keeps only the enemies spawned after the boss appeared.
                spawned.Clear();
                world.WaitFor(() => spawned.Count >= 3, 30f);
            }
            finally
            {
                Assets.Scripts.Game.Manager.WaveManager.EnemyInstantiated -= onSpawned;
            }

            // These are the configured entries at index 2 of level 10's wave list. Each spawned
            // enemy's EnemyIndex points into them.
            var wave = Assets.Scripts.PouSmash.Instance.LevelWaves[10][2].waveEnemies;
            Assert.Equal(EnemyType.Ani, (EnemyType)wave[0].eid);
            Assert.All(spawned, enemy =>
            {
                // Each spawned enemy must have the type and spawn position of the entry at its own
                // index, not just of the wave's first entry.
                Assert.Equal(enemy.EnemyType, (EnemyType)wave[enemy.EnemyIndex].eid);
                Assert.Equal(wave[enemy.EnemyIndex].sp, enemy._spawnPosition);
            });
        }

        [Fact]
        public void TheStoneBossSendsItsFistsDownAtTheBaseAndOnceTheyAreBackItPreparesItsNextAttack()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 119");
            world.StartOnMap();
            world.PlayFromMap("LevelItem_120");
            var boss = (StoneBossBossBehaviour)Game.SpawnedBoss;
            // The boss's fist counts as out while any one of its three fist objects is active.
            bool FistOut() => boss.SingleFist.activeSelf || boss.LeftFist.activeSelf || boss.RightFist.activeSelf;
            var fistHits = new List<double>();
            int enrages = 0;
            // A hit on the hero is only counted while a fist is out, which is how a hit is
            // credited to the fists.
            Action<double> onDamaged = damage =>
            {
                if (FistOut())
                    fistHits.Add(damage);
            };
            boss.EnrageStarted += () => enrages++;
            // The other enemies are smashed near the base, so that only the boss hurts it and its waves last.
            void PlayUntil(Func<bool> condition)
            {
                // Each phase gets at most 600 steps of 0.1 s, which is 60 s. The assert then fails
                // with the look output as its message.
                for (int i = 0; i < 600 && !condition(); i++)
                {
                    SmashEnemies(e => e.transform.position.y < -2f);
                    Engine.Run(0.1f);
                }
                Assert.True(condition(), world.Do("look"));
            }
            BaseHeroBehaviour.GetDamaged += onDamaged;
            try
            {
                PlayUntil(() => fistHits.Count > 0);
                // The first fist hit must equal either the boss's full ModifiedDamage or half of
                // it.
                Assert.Contains(fistHits[0], new double[] { boss.ModifiedDamage, boss.ModifiedDamage / 2f });
                PlayUntil(() => !FistOut());
                // Taking the enrage count after the fists are back means only a later enrage
                // counts as the next attack.
                int attacks = enrages;
                PlayUntil(() => enrages > attacks);
            }
            finally
            {
                BaseHeroBehaviour.GetDamaged -= onDamaged;
            }
        }

        [Fact]
        public void AFlyingHeadWeavesAndTheWhintosserMiniBossShowsItsHealthBarSprintsNearTheBaseAndTakesThreeSmashes()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 38");
            world.StartOnMap();
            world.PlayFromMap("LevelItem_39");

            // The first flying head is watched on its way down (smashed once low), the others smashed.
            StandardEnemyBehaviour miniBoss = null, flyingHead = null;
            // These are x positions of the watched head taken while it is above y = 0. The later
            // check looks for an index k where the steps change sign, e.g. 0.5, 0.8, 0.6 gives 0.3
            // × -0.2 < 0. It needs at least two samples, because Enumerable.Range throws on a
            // negative count.
            var headX = new List<float>();
            // The loop runs at most 3000 steps of 0.1 s, which is 300 s, until an active mini-boss
            // appears.
            for (int i = 0; i < 3000 && miniBoss == null; i++)
            {
                // The ??= picks the first active flying head once, and later heads never replace
                // it.
                flyingHead ??= Game.SpawnedEnemiesDict.Values.FirstOrDefault(e => e is FlyingHeadEnemyBehaviour && e.gameObject.activeInHierarchy);
                if (flyingHead != null && !flyingHead.IsDead && flyingHead.transform.position.y > 0f)
                {
                    headX.Add(flyingHead.transform.position.x);
                }
                // The mini-boss is never tapped here. The watched head is only tapped once it is
                // at or below y = 0.
                SmashEnemies(e => !e.IsMiniBoss && (e != flyingHead || e.transform.position.y <= 0f));
                Engine.Run(0.1f);
                miniBoss = Game.SpawnedEnemiesDict.Values.FirstOrDefault(e => e.IsMiniBoss && e.gameObject.activeInHierarchy);
            }
            // It turns sideways mid-field, where a walker goes on until the field's side.
            Assert.Contains(Enumerable.Range(1, headX.Count - 2).Where(k => (headX[k] - headX[k - 1]) * (headX[k + 1] - headX[k]) < 0f), k => Math.Abs(headX[k]) < 2f);

            Assert.IsType<WhintosserEnemyBehaviour>(miniBoss);
            MiniBossBar bar = miniBoss.GetComponentInChildren<MiniBossBar>();
            Assert.True(bar.gameObject.activeInHierarchy);
            Tap(miniBoss.transform.position);
            Engine.Run(1f);
            Assert.False(miniBoss.IsDead);
            // The one tap must leave the mini-boss alive but lower its bar's fill below full.
            Assert.True(bar.MiniBossHitPointsImage.fillAmount < 1f);

            // Near the base it stops to prepare, then charges at several times its walking speed.
            float y = miniBoss.transform.position.y, walking = 0f, fastest = 0f;
            bool stopped = false;
            // The loop stops once a speed measured after a stop is more than twice the first
            // walking speed, or after 300 steps.
            for (int i = 0; i < 300 && fastest <= 2f * walking; i++)
            {
                SmashEnemies(e => !e.IsMiniBoss);
                Engine.Run(0.1f);
                // Speed here is downward distance per second, because y falls as the mini-boss
                // walks toward the base.
                float speed = (y - miniBoss.transform.position.y) / 0.1f;
                y = miniBoss.transform.position.y;
                // The first measured speed is kept as the walking speed. After that, this line
                // just keeps the value.
                walking = walking == 0f ? speed : walking;
                // Once the mini-boss stands still for a step, the flag stays set for the rest of
                // the loop.
                stopped |= speed == 0f;
                // The top speed only counts after the stop. For example, walking at 1.0, then a
                // stop, then 2.5 ends the loop because 2.5 > 2.0.
                fastest = stopped ? Math.Max(fastest, speed) : 0f;
            }
            Assert.True(walking > 0f && fastest > 2f * walking);

            // Together with the earlier tap, these make three smashes, and only the third one
            // kills.
            Tap(miniBoss.transform.position);
            Assert.False(miniBoss.IsDead);
            Tap(miniBoss.transform.position);
            Assert.True(miniBoss.IsDead);
        }

        [Fact]
        public void ASmashedCadejoLeavesSmokeWhereItFellForAFewSeconds()
        {
            // The third chakra is reached: the second's enemies load when it is chosen.
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 80");
            world.StartOnMap();
            world.ChooseChakra("Second");
            // With the Second chakra chosen, LevelItem_41 is that chakra's pin and the level holds
            // its enemies.
            world.PlayFromMap("LevelItem_41");

            CadejoEnemyBehaviour cadejo = null;
            for (int i = 0; i < 600 && cadejo == null; i++)
            {
                // The Cadejo is left alone until it shows up, and every other enemy is smashed.
                SmashEnemies(e => !(e is CadejoEnemyBehaviour));
                Engine.Run(0.5f);
                cadejo = Game.SpawnedEnemiesDict.Values.OfType<CadejoEnemyBehaviour>().FirstOrDefault(e => e.gameObject.activeInHierarchy);
            }
            cadejo.SmokeChance = 100; // a Cadejo leaves smoke by chance; this one surely
            // The position is taken before the tap, because the smoke is expected where the Cadejo
            // stood when it was smashed.
            Vector2 fell = cadejo.transform.position;
            Tap(fell);
            Engine.Run(0.5f);

            // FindObjectOfType finds only active objects, so the smoke must exist and be active
            // half a second after the tap.
            CadejoSmoke smoke = UnityEngine.Object.FindObjectOfType<CadejoSmoke>();
            Assert.True(cadejo.IsDead);
            Assert.True(Vector2.Distance(fell, smoke.transform.position) < 0.5f);
            // After five more seconds the smoke object must no longer be active.
            Engine.Run(5f);
            Assert.False(smoke.gameObject.activeInHierarchy);
        }

        [Fact]
        public void ABonusLevelFromItsPinIsReportedThroughTheBonusLevelRequests()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 30");
            world.StartOnMap();
            world.PlayFromMap("LevelItem_Bonus");

            // The level is played until its completion event arrives, for at most 300 s of game
            // time.
            for (int i = 0; i < 600 && _completed.Count == 0; i++)
            {
                SmashEnemies();
                Engine.Run(0.5f);
            }

            // The bonus pin starts and completes as level 501.
            Assert.Equal(new[] { 501 }, _started);
            Assert.Equal(new[] { (LevelResults.Succeeded, 501) }, _completed);
            // A successful bonus level stores no star entry for 501 on the server.
            Assert.False(world.Server.Users.All.Single().Stars.ContainsKey(501));

            // The cinematic after it, skipped once its buttons come in near the video's end, leads to the chakra's levels.
            var cinematic = (Assets.Scripts.Views.Popups.CinematicPopupView)Nav.Popup.Definitions[ContentType.Cinematic];
            // The skip is clicked only after the continue button is active, and the wait gives up
            // after 30 s.
            world.WaitFor(() => cinematic.ContinueButton.gameObject.activeInHierarchy, 30f);
            world.Do("click CinematicPopupView OnSkipButtonClick");
            world.Do("wait 5");
            Assert.Equal(ContentType.Map, Nav.Panel.ActivePanelView.ContentType);
            Assert.True(Assets.Scripts.PouSmash.Instance.MapPanelView.EpisodeMap.gameObject.activeInHierarchy);
            // The first chakra's bonus pin is open from level 25 on.
            Assert.True(UnityEngine.Object.FindObjectOfType<Assets.Scripts.Game.Views.BonusLevelItemView>().PinButton.interactable);
        }

        [Fact]
        public void SurvivalAnnouncedOnceEndsWhenTheBaseFallsWithScoreNewHighScoreAndRewardThenRestartsOrReturnsToTheMap()
        {
            // Here the tutorial step is 9, not 100, and in this run the smash button first shows
            // the survival-unlocked announcement.
            using var world = GameWorld.Start("--tutorial-step 9 --levels-passed 10");
            world.StartOnMap();
            var gameTypes = (GameTypeSelectionPopupView)Nav.Popup.Definitions[ContentType.GameTypeSelection];
            world.Do("click CommonUIController OnSmashButtonClick");
            world.Do("wait 2");
            Assert.True(gameTypes.SurvivalModeUnlockedPopupView.gameObject.activeSelf);
            world.Do("click SurvivalModeUnlockedPopupView OnOkayButtonClicked");
            world.Do("wait 1");

            // The shield popup opens while the game-type popup is still closing: it is the active one.
            world.Do("click GameTypeSelectionPopupView OnSurvivalButtonClick");
            world.Do("wait 3");
            // The shield popup must be the active popup even though the game-type popup is still
            // closing.
            Assert.IsType<ShieldPopupView>(Nav.Popup.ActivePopupView);
            world.Do("click ShieldPopupView OnContinueButtonClick");
            world.CloseThePopupsBeforePlay();
            SurvivalManager survival = Game.SurvivalManager;
            // Enemies are smashed until the score reaches 20, and then the base is left to fall.
            PlayUntilTheBaseFalls(survival, 20);

            // The score reported when the base fell; an enemy that reaches the base after it still scores, so the ending
            // (which reads the score when it opens) shows at least that.
            var ending = (SurvivalEndingPopupView)Nav.Popup.ActivePopupView;
            // This is the high score that the server kept for survival entry 1. It must be at
            // least the mark of 20.
            int score = world.Server.Users.All.Single().Survival[1].HighScore;
            Assert.True(score >= 20);
            Assert.True(survival.IsHighScore);
            Assert.True(ending.NewRecordPanel.activeSelf);
            Assert.StartsWith("SCORE: ", ending.NewRecord_ScoreText.text);
            // The shown score must lie between the score reported to the server and the manager's
            // current score.
            Assert.InRange(int.Parse(ending.NewRecord_ScoreText.text.Substring("SCORE: ".Length)), score, survival.Score);
            // The reward text uses integer division. For example, a score of 45 with 10 points per
            // chi shows "x4".
            Assert.Equal("x" + score / GameServer.GameConfig.SurvivalPointsPerChi, ending.NewRecord_ChiRewardFromEnemiesAmount.text);

            world.Do("click SurvivalEndingPopupView OnRestartButtonClick");
            world.CloseThePopupsBeforePlay();
            // A restart must reset the same manager to score 0 and wave 1.
            Assert.Equal(0, survival.Score);
            Assert.Equal(1, survival.WaveNo);

            // The main menu button leads to the map; the next game-type popup no longer announces survival.
            PlayUntilTheBaseFalls(survival, 0);
            world.Do("click SurvivalEndingPopupView OnReturnMainMenuButtonClick");
            world.Do("wait 5");
            Assert.Equal(ContentType.Map, Nav.Panel.ActivePanelView.ContentType);
            world.Do("click CommonUIController OnSmashButtonClick");
            world.Do("wait 2");
            // The popup shown must be the same game-type popup instance as before, and this time
            // without the announcement.
            Assert.Same(gameTypes, Nav.Popup.ActivePopupView);
            Assert.False(gameTypes.SurvivalModeUnlockedPopupView.gameObject.activeSelf);
        }

        [Fact]
        public void SurvivalInAnEarlierChakraFightsThatChakrasEnemies()
        {
            using var world = GameWorld.Start("--tutorial-step 100 --levels-passed 80");
            world.StartOnMap();
            world.ChooseChakra("Second");
            world.Do("click CommonUIController OnSmashButtonClick");
            world.Do("wait 2");
            world.Do("click GameTypeSelectionPopupView OnSurvivalButtonClick");
            world.CloseThePopupsBeforePlay();

            // This waits for the first live enemy that is not a friend, for at most 30 s.
            StandardEnemyBehaviour enemy = world.WaitForEnemy(e => !e.IsActuallyFriend, 30f);
            Assert.Contains((int)enemy.EnemyType, Assets.Scripts.PouSmash.Instance.Episodes[EpisodeTypes.SecondChakra].episodeEnemies);
        }

        // Smashes the enemies until the score reaches a mark, then lets them hit the base until survival's ending shows.
        private static void PlayUntilTheBaseFalls(SurvivalManager survival, int mark)
        {
            // The loop stops once the survival ending popup is active, or after 600 half-second
            // steps.
            for (int i = 0; i < 600 && Nav.Popup.ActivePopupView?.ContentType != ContentType.SurivalEndingPopup; i++)
            {
                if (survival.Score < mark)
                {
                    SmashEnemies();
                }
                Engine.Run(0.5f);
            }
            // The extra two seconds let the ending popup finish opening before the test reads it.
            Engine.Run(2f);
        }

        private static void SmashEnemies(Func<StandardEnemyBehaviour, bool> which = null)
        {
            // The filter is turned into a list before any tap, so the taps go to the enemies that
            // were present when this call began.
            foreach (StandardEnemyBehaviour enemy in Game.SpawnedEnemiesDict.Values
                .Where(e => e.gameObject.activeInHierarchy && !e.IsActuallyFriend && !e.IsDead && (which == null || which(e))).ToList())
            {
                Tap(enemy.transform.position);
            }
        }

        // A touch there: down for a frame, lifted the next, as the start program's tap does (not where it would smash a civilian).
        private static void Tap(Vector2 position)
        {
            // A tap within 0.8 of an active friend is skipped, so an enemy standing next to a
            // civilian may be left untouched.
            if (Game.SpawnedEnemiesDict.Values.Any(e => e.IsActuallyFriend && e.gameObject.activeInHierarchy && Vector2.Distance(e.transform.position, position) < 0.8f))
            {
                return;
            }
            PouSmashPlayer.Program.Tap(position);
        }

        /// <summary>
        /// Only the level id is kept, and the episode is dropped.
        /// </summary>
        private void OnLevelStarted(EpisodeTypes episode, int levelId) => _started.Add(levelId);

        /// <summary>
        /// Only the result and the level id are kept, and the stars, reward and the other values
        /// are dropped.
        /// </summary>
        private void OnLevelCompleted(LevelResults result, EpisodeTypes episode, int levelId, int stars, int reward, int health, float duration, bool civilianSmashed) =>
            _completed.Add((result, levelId));
    }
}
