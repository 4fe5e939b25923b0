/*
 * Drives enemy waves for a level or survival run. A wave is chosen, its enemies are sorted by
 * their ca time, and they are spawned one by one from the object pool on a schedule measured from
 * wave start, with time spent paused added back. FillSpawnList picks the wave, either built by the
 * survival manager or read from the level's wave dictionary, and starts EnemySpawnCoroutine. When
 * the panel reports a cleared wave, the next FillSpawnList is queued to run once
 * IsFillingSpawnlist drops. A lost level records where the wave stood, so a continue can replay
 * that wave from its oldest enemy still on screen and credit earlier enemies as killed. Spawned
 * enemies and bosses are registered in GamePanelView.SpawnedEnemiesDict and announced through
 * static events, while the wave bar moves toward the share of waves reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Chronos;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Views;
using Assets.Plugins.Raldadex;
using UnityEngine;

namespace Assets.Scripts.Game.Manager
{
    public class WaveManager : MonoBehaviour
    {
        public Transform SpawnPosesObject;
        /// <summary>
        /// Needs at least five points: random placement picks indices 0 to 4, and a positive sp
        /// value is a 1-based index into this array.
        /// </summary>
        public Transform[] SpawnPoses;

        public Transform Right;
        public Transform Left;
        public Transform Bottom;

        public int SpawnSpeed;

        /// <summary>
        /// Reset to 0 on enable and increased before each wave, so the first wave is number 1,
        /// matching the 1-based keys of the level wave dictionary.
        /// </summary>
        public int CurrentWaveNumber = 0;
        /// <summary>
        /// Set when a wave starts filling and cleared by EnemySpawnCoroutine after its last entry;
        /// FillSpawnListCoroutine waits on it before starting the next wave.
        /// </summary>
        public bool IsFillingSpawnlist = false;

        public Transform SpawnPosesOriginalLocation;
        public Transform[] BossLevelCreatureSpawnLocations;
        /// <summary>
        /// Indexed by episode value minus one and used on levels whose id is a multiple of 40; the
        /// ordinary-level array below uses the same indexing.
        /// </summary>
        public Transform[] BossSpawnLocations;
        public Transform[] BossSpawnLocationsForOrdinaryLevels;
        /// <summary>
        /// While true, no further boss is spawned, either at wave start or from boss entries in a
        /// wave list; OnEnable resets it.
        /// </summary>
        public bool BossSpawn { get; set; }
        public Wave CurrentWave { get; set; }
        public Timeline WaveManagerTimeline;
        private PouSmash _pouSmash;
        private EnemyType _enemyType;
        /// <summary>
        /// Shared id source for wave enemies and CreateEnemyOutOfWave, so each spawned enemy gets
        /// its own key in SpawnedEnemiesDict.
        /// </summary>
        private int _spawnedEnemyCounter = 0;
        /// <summary>
        /// 1-based position in the wave from which a continue resumes; LevelCompleted raises it on
        /// a loss and resets it to 1 otherwise.
        /// </summary>
        private int _resumeWaveEnemyIndex = 1;

        /// <summary>
        /// Survival wave length passed to the survival manager; it grows by one per wave and is
        /// capped at 50 where it is used.
        /// </summary>
        private int _waveDuration = 10;

        private Dictionary<int, Wave> _currentLevelWavesDict;
        private bool _isEnemyThrower = false;
        private int _minChallangeRating = 0;

        /// <summary>
        /// Seconds added to the wave start time, so paused or unfocused time does not count toward
        /// an enemy's ca delay.
        /// </summary>
        private float _pausedTime;
        private int _oldestEnemyOnScreenIndex;
        private int _waveId;
        private bool _bossSpawnFromPreviousWavesDuringContinue;

        private Coroutine _currentCoroutine;
        private Coroutine _fillSpawnListCoroutine;

        /// <summary>
        /// Wall-clock marks for a pause or focus loss; their difference is added to _pausedTime on
        /// resume.
        /// </summary>
        DateTime _pauseTime;
        DateTime _resumeTime;

        public static event Action<BaseEnemyBehaviour> EnemyInstantiated;
        public static event Action<StandardBossBehaviour> BossInstantiated;
        public static event Action<int> WaveStarted;

        public int EnemyIndex = 0;


        #region Awake - OnEnable - OnDisable

        private void Awake()
        {
            // Waits made through this Timeline follow the shared global clock keyed "Enemy", so
            // changing that clock's time scale stretches or shrinks every spawn delay here.
            WaveManagerTimeline = gameObject.AddComponent<Timeline>();
            WaveManagerTimeline.mode = TimelineMode.Global;
            WaveManagerTimeline.globalClockKey = "Enemy";
            WaveManagerTimeline.rewindable = false;

            _pouSmash = PouSmash.Instance;

            // Holds the same Transform reference as SpawnPosesObject, so later localPosition
            // changes to that object show through it too.
            SpawnPosesOriginalLocation = SpawnPosesObject.transform;
        }

        private void OnEnable()
        {
            // These are static events, so they are paired with the removals in OnDisable to keep a
            // disabled manager from reacting.
            LevelController.LevelCompleted += LevelCompleted;
            GamePanelView.WaveEnemiesAreKilled += WaveEnemiesAreKilled;
            LevelController.PassedNextLevel += LevelControllerOnPassedNextLevel;
            GamePanelView.GamePausedEvent += GamePanelView_GamePausedEvent;

            _bossSpawnFromPreviousWavesDuringContinue = false;
            CurrentWaveNumber = 0;

            BossSpawn = false;
        }

        private void OnDisable()
        {
            _pouSmash.GamePanelView.ClearAllEnemiesCurrentlyOnLevel(true, true, true, true);

            _bossSpawnFromPreviousWavesDuringContinue = false;

            LevelController.LevelCompleted -= LevelCompleted;
            GamePanelView.WaveEnemiesAreKilled -= WaveEnemiesAreKilled;
            LevelController.PassedNextLevel -= LevelControllerOnPassedNextLevel;
            GamePanelView.GamePausedEvent -= GamePanelView_GamePausedEvent;

            // Stops the running spawn coroutine so no further enemy is spawned after the manager
            // is disabled.
            if (_currentCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_currentCoroutine);
                _currentCoroutine = null;
            }
        }

        #endregion

        /// <summary>
        /// A non-loss result returns the resume index to 1. A loss records where the wave stood for
        /// a later continue: the lowest EnemyIndex among hostile enemies still on screen is added
        /// to the index, and the current wave id is kept.
        /// </summary>
        private void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            if (levelResult != LevelResults.Lost)
            {
                _resumeWaveEnemyIndex = 1;
                return;
            }

            if (_pouSmash.GamePanelView.SpawnedEnemiesDict != null && _pouSmash.GamePanelView.SpawnedEnemiesDict.Count > 0)
            {
                var tempEnemyList = new List<StandardEnemyBehaviour>();
                // Friends are left out, so only hostile enemies decide the resume point.
                for (int i = _pouSmash.GamePanelView.SpawnedEnemiesDict.Count - 1; i >= 0; i--)
                {
                    var pair = _pouSmash.GamePanelView.SpawnedEnemiesDict.ElementAt(i);
                    if (!pair.Value.IsActuallyFriend)
                        tempEnemyList.Add(pair.Value);
                }

                if (tempEnemyList.Count > 0)
                    _resumeWaveEnemyIndex += tempEnemyList.Min(e => e.EnemyIndex);
            }

            _oldestEnemyOnScreenIndex = _resumeWaveEnemyIndex;
            _waveId = CurrentWave.wid;
        }


        /// <summary>
        /// Losing focus while the clock runs records the time; regaining focus while it runs adds
        /// the gap to _pausedTime, pushing the remaining spawns back by the time spent away.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus == false)
            {
                if (!WaveManagerTimeline.clock.paused)
                    _pauseTime = DateTime.Now;
                return;
            }


            if (WaveManagerTimeline.clock.paused == false)
            {
                _resumeTime = DateTime.Now;
                _pausedTime += (float)_resumeTime.Subtract(_pauseTime).TotalSeconds;

            }
        }


        /// <summary>
        /// A panel pause records its start, and unpausing adds the whole pause length to
        /// _pausedTime.
        /// </summary>
        private void GamePanelView_GamePausedEvent(bool isPaused)
        {
            if (isPaused)
            {
                _pauseTime = DateTime.Now;
            }
            else
            {
                _resumeTime = DateTime.Now;
                _pausedTime += (float)_resumeTime.Subtract(_pauseTime).TotalSeconds;
            }
        }

        #region Public Methods

        /// <summary>
        /// Spawns one enemy outside any wave schedule with the given position, scale, damage and
        /// speed. It takes the next id from the shared counter and registers in SpawnedEnemiesDict,
        /// but it is not added to the wave enemy count and raises no EnemyInstantiated event.
        /// </summary>
        public void CreateEnemyOutOfWave(EnemyType enemyType, EpisodeTypes episodeType, DirectionTypes direction, Vector3 pos, Transform parent, float uniformScale = 1, double damage = 20, float moveSpeedMultiplier = 1f)
        {
            var enemyGameObject = ObjectPoolManager.Spawn(_pouSmash.AssetBundleController.AssetManager.GetEnemyResource(episodeType, enemyType.ToString()), parent, pos);
            var enemy = enemyGameObject.GetComponent<StandardEnemyBehaviour>();
            enemy.gameObject.transform.localScale = Vector3.one * uniformScale;
            enemy.gameObject.transform.position = pos;
            enemy.EnemyDirection = direction;
            enemy.SetEnemyFeatures();
            _spawnedEnemyCounter++;
            enemy.EnemyId = _spawnedEnemyCounter;
            enemy.Enemy.EnemyHitPower = damage;
            enemy.SetEnemyMovement(moveSpeedMultiplier);

            if (!_pouSmash.GamePanelView.SpawnedEnemiesDict.ContainsKey(_spawnedEnemyCounter))
            {
                _pouSmash.GamePanelView.SpawnedEnemiesDict.Add(_spawnedEnemyCounter, enemy);
            }
        }
        #endregion

        private void LevelControllerOnPassedNextLevel(int levelId, Dictionary<int, Wave> nextLevelWaves)
        {
        }

        /// <summary>
        /// Runs when the panel reports the wave's enemies dead; a pending fill coroutine is
        /// replaced, so at most one waits to start the next wave.
        /// </summary>
        private void WaveEnemiesAreKilled()
        {
            if (_fillSpawnListCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_fillSpawnListCoroutine);
                _fillSpawnListCoroutine = null;
            }

            _fillSpawnListCoroutine = MELRETRACoroutineController.StartChildCoroutine(FillSpawnListCoroutine());
        }

        public void FireWaveStarted(int waveNo)
        {
            if (WaveStarted != null)
                WaveStarted(waveNo);
        }

        #region Parsing & Spawning

        private IEnumerator FillSpawnListCoroutine()
        {
            // Be sure the Spawn List is finished before trying to file the new wave
            while (IsFillingSpawnlist)
            {
                // Polls once per fixed step of the Enemy timeline until the running spawn
                // coroutine has gone through its list.
                yield return WaveManagerTimeline.WaitForSeconds(WaveManagerTimeline.fixedDeltaTime);
            }

            FillSpawnList(GamePanelView.CurrentGameType);
        }

        /// <summary>
        /// Starts the next wave and returns whether one was started. Survival always builds a fresh
        /// wave and returns true; a level returns false when the next wave number has no entry in
        /// the level's dictionary.
        /// </summary>
        public bool FillSpawnList(GameTypes gameType)
        {
            IsFillingSpawnlist = true;

            // Create a wave to fill the spawn list
            if (gameType == GameTypes.Survival)
            {
                CurrentWaveNumber++;
                // _waveDuration is passed before it is incremented, so waves get 10, 11, 12 and so
                // on, up to 50.
                CurrentWave = _pouSmash.GamePanelView.SurvivalManager.CreateAndReturnWave(Mathf.Min(50, _waveDuration++), CurrentWaveNumber, true);

                _pouSmash.GamePanelView.TotalKilledEnemyCountInWave = 0;

                MELRETRACoroutineController.StartChildCoroutine(MoveWaveIndicatorCoroutine(GamePanelView.CurrentGameType, 1f, 0.1f, true));


                _currentCoroutine = MELRETRACoroutineController.StartChildCoroutine(EnemySpawnCoroutine());

                return true;
            }


            // The level dictionary must be loaded before the continue branch below, which reads
            // earlier waves from it.
            FillLevelWavesDict();

            // On a continue the saved wave id minus one is restored, so the increment below
            // replays the same wave instead of advancing; earlier enemies are credited as killed
            // and the wave bar is moved to the restored position.
            if (_pouSmash.GamePanelView.IsGameResumedWithChiOrAd)
            {
                CurrentWaveNumber = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("LastPlayedWaveId") - 1;
                EnemiesAreDeadInThePreviousWaves();
                MoveWaveIndicator();
            }
            else
            {
                _resumeWaveEnemyIndex = 1;
            }

            CurrentWaveNumber += 1;

            if (!_currentLevelWavesDict.ContainsKey(CurrentWaveNumber))
            {
                return false;
            }
            else
            {
                // Stored so a later continue knows which wave was being played.
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("LastPlayedWaveId", CurrentWaveNumber);

                CurrentWave = _currentLevelWavesDict[CurrentWaveNumber];
                _pouSmash.GamePanelView.TotalKilledEnemyCountInWave = 0;
                _currentCoroutine = MELRETRACoroutineController.StartChildCoroutine(EnemySpawnCoroutine());
                return true;
            }
        }

        public void FillLevelWavesDict()
        {
            _currentLevelWavesDict = _pouSmash.LevelWaves[_pouSmash.LevelController.CurrentLevel.id];
        }

        #endregion

        #region Waveboard Operations

        /// <summary>
        /// Animates the wave bar fill toward position on the Enemy timeline. With useLerp each step
        /// closes delta of the remaining gap, so the bar never lands exactly and stops within
        /// epsilon 0.002; without it, delta is added per step and epsilon is 0. Example: fill 0.5,
        /// target 0.75, delta 0.1 gives 0.525, then 0.5475, and so on. Survival only plays the
        /// progress sound and leaves the bar and callback untouched.
        /// </summary>
        private IEnumerator MoveWaveIndicatorCoroutine(GameTypes gameType, float position, float delta, bool useLerp = false, Action callback = null)
        {
            var i = _pouSmash.CommonUiController.InGameUiObjects.WaveBar.fillAmount;

            var epsilon = !useLerp ? 0 : 0.002f;

            if (gameType == GameTypes.Level)
            {
                // The flag is true on the level's last wave.
                _pouSmash.AudioController.PlayWaveProgressAudio(CurrentWaveNumber == _currentLevelWavesDict.Count);

                while (_pouSmash.CommonUiController.InGameUiObjects.WaveBar.fillAmount + epsilon < position)
                {
                    if (useLerp)
                    {
                        _pouSmash.CommonUiController.InGameUiObjects.WaveBar.fillAmount = Mathf.Lerp(_pouSmash.CommonUiController.InGameUiObjects.WaveBar.fillAmount, position, delta);
                    }
                    else
                    {
                        _pouSmash.CommonUiController.InGameUiObjects.WaveBar.fillAmount += delta;
                    }
                    yield return WaveManagerTimeline.WaitForSeconds(WaveManagerTimeline.fixedDeltaTime);
                }

                if (callback != null)
                    callback();
            }
            else if (gameType == GameTypes.Survival)
            {
                _pouSmash.AudioController.PlayWaveProgressAudio(false);
            }
        }


        #endregion

        /// <summary>
        /// Spawns the current wave's entries in ca order. Each entry waits until its ca in seconds
        /// has passed since wave start plus _pausedTime, then is placed at a spawn point and
        /// registered. The loop exits early whenever the game leaves the InGame state.
        /// </summary>
        IEnumerator EnemySpawnCoroutine()
        {
            // Wave Time for Enemy Spawns
            _pausedTime = 0f;
            EnemyIndex = 0;
            var waveEnemiesList = new List<EnemyDetails>();
            // On a continue the wave is rebuilt from copies starting at the oldest enemy still on
            // screen, so the stored wave data is not altered.
            if (_pouSmash.GamePanelView.IsGameResumedWithChiOrAd)
            {
                var firstEnemyCa = CurrentWave.waveEnemies[_oldestEnemyOnScreenIndex - 1].ca;
                for (int j = 0; j < CurrentWave.waveEnemies.Count; j++)
                {
                    if (j >= _oldestEnemyOnScreenIndex - 1)
                    {
                        waveEnemiesList.Add(new EnemyDetails()
                        {
                            ca = CurrentWave.waveEnemies[j].ca,
                            dir = CurrentWave.waveEnemies[j].dir,
                            eid = CurrentWave.waveEnemies[j].eid,
                            sp = CurrentWave.waveEnemies[j].sp
                        });
                    }
                }
                // Shifts delays so the first resumed enemy comes at once; the shift stops at the
                // first entry with ca of 1 or less. Example: oldest index 3 and ca values 0, 2, 5,
                // 7 give copies 5 and 7, shifted to 0 and 2.
                for (int j = 0; j < waveEnemiesList.Count; j++)
                {
                    if (waveEnemiesList[j].ca <= 1)
                        break;

                    waveEnemiesList[j].ca -= firstEnemyCa;
                }

                _pouSmash.GamePanelView.IsGameResumedWithChiOrAd = false;
            }
            else
            {
                // Without a continue this is the wave's own list, so the sort below reorders
                // CurrentWave.waveEnemies itself.
                waveEnemiesList = CurrentWave.waveEnemies;
            }

            if (GamePanelView.CurrentGameType == GameTypes.Level)
            {
                // Civilians and bosses are left out of the enemies the panel expects killed;
                // civilians are counted separately.
                _pouSmash.GamePanelView.WaveEnemyCount = waveEnemiesList.Count(e => !e.CheckIsCivilian() && !e.CheckIsBoss());
                _pouSmash.GamePanelView.CivilianCount = waveEnemiesList.Count(e => e.CheckIsCivilian());
            }
            else if (GamePanelView.CurrentGameType == GameTypes.Survival)
            {
                _pouSmash.GamePanelView.WaveEnemyCount = _pouSmash.GamePanelView.SurvivalManager.NumberOfenemiesOnWave;
            }

            if (GamePanelView.CurrentGameType != GameTypes.Survival && !BossSpawn)
            {
                // A boss appears at wave start on levels whose id is a multiple of 40, or when a
                // continue found a boss in the waves already played.
                if ((_pouSmash.LevelController.CurrentLevel.id % 40 == 0) || _bossSpawnFromPreviousWavesDuringContinue)
                {

                    BossSpawn = true;
                    string bossName = string.Empty;

                    switch (_pouSmash.EpisodeController.CurrentEpisode)
                    {
                        case EpisodeTypes.WindBoss:
                            bossName = "Ani";
                            break;
                        case EpisodeTypes.TropicalBoss:
                            bossName = "Sanshee";
                            break;
                        case EpisodeTypes.StoneBoss:
                            bossName = "StoneBoss";
                            break;
                        default:
                            bossName = "NoBoss";
                            break;
                    }

                    var bossGo = _pouSmash.AssetBundleController.AssetManager.GetEnemyResource(_pouSmash.EpisodeController.CurrentEpisode, bossName);
                    // The boss is first spawned at the boss-level point and then moved to the
                    // point that suits the level kind below.
                    var boss = ObjectPoolManager.Spawn(bossGo, _pouSmash.GamePanelView.EnemySpawnContainer, BossSpawnLocations[(int)_pouSmash.EpisodeController.CurrentEpisode - 1].position);
                    var bossBehaviour = boss.GetComponent<StandardBossBehaviour>();
                    if (_pouSmash.LevelController.CurrentLevel.id % 40 == 0)
                    {
                        boss.transform.position = BossSpawnLocations[(int)_pouSmash.EpisodeController.CurrentEpisode - 1].position;
                    }
                    else
                    {
                        boss.transform.position = BossSpawnLocationsForOrdinaryLevels[(int)_pouSmash.EpisodeController.CurrentEpisode - 1].position;
                    }
                    boss.transform.rotation = Quaternion.identity;
                    boss.SetActive(true);
                    // The continue flag is used up once the boss is spawned.
                    _bossSpawnFromPreviousWavesDuringContinue = false;
                    FireBossInstantiated(bossBehaviour);
                }
            }

            // Start time for all ca delays in this coroutine.
            var currentTime = DateTime.Now;
            waveEnemiesList.Sort(delegate(EnemyDetails e1, EnemyDetails e2) { return e1.ca.CompareTo(e2.ca); });

            FireWaveStarted(CurrentWaveNumber);

            if (GamePanelView.CurrentGameType != GameTypes.Survival)
            {
                if (_pouSmash.LevelController.CurrentLevel.id % 40 == 0)
                {
                    // Boss levels index this array by episode value, while ordinary levels and
                    // survival use its entry 0.
                    SpawnPosesObject.localPosition = BossLevelCreatureSpawnLocations[(int) _pouSmash.EpisodeController.CurrentEpisode].localPosition;
                }
                else
                {
                    SpawnPosesObject.localPosition = BossLevelCreatureSpawnLocations[0].localPosition;
                }
            }
            else
            {
                SpawnPosesObject.localPosition = BossLevelCreatureSpawnLocations[0].localPosition;
            }

            foreach (var currentWaveWaveEnemy in waveEnemiesList)
            {
                if (GamePanelView.CurrentGameState != GameStates.InGame)
                    yield break;

                var enemyName = ((EnemyType) currentWaveWaveEnemy.eid).ToString();

                // Bonus levels load their enemies from the episode after the current one.
                var enemyGameObject = _pouSmash.AssetBundleController.AssetManager.GetEnemyResource((_pouSmash.LevelController.IsBonusLevel()) ? (EpisodeTypes) (byte) (_pouSmash.EpisodeController.CurrentEpisode + 1) : _pouSmash.EpisodeController.CurrentEpisode, enemyName);

                // Entries without a loadable resource are skipped without waiting.
                if (enemyGameObject == null)
                {
                    continue;
                }

                // Example: ca 3.5 with 2 seconds paused spawns once 5.5 seconds of wall time have
                // passed since wave start. While the panel reports a pause, each step also adds
                // one fixed step to _pausedTime so the delay does not run down.
                while (_pouSmash.GamePanelView.IsGamePaused || currentWaveWaveEnemy.ca*1000 > DateTime.Now.Subtract(currentTime.AddSeconds(_pausedTime)).TotalMilliseconds)
                {
                    if (_pouSmash.GamePanelView.IsGamePaused)
                        _pausedTime += WaveManagerTimeline.fixedDeltaTime;
                    yield return WaveManagerTimeline.WaitForSeconds(WaveManagerTimeline.fixedDeltaTime);
                }

                if (GamePanelView.CurrentGameState != GameStates.InGame)
                    yield break;

                if (!currentWaveWaveEnemy.CheckIsBoss())
                {
                    var go = ObjectPoolManager.Spawn(enemyGameObject, _pouSmash.GamePanelView.EnemySpawnContainer);
                    go.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    go.transform.localScale = enemyGameObject.transform.localScale;
                    var enemy = go.GetComponent<StandardEnemyBehaviour>();
                    _enemyType = (EnemyType) currentWaveWaveEnemy.eid;
                    enemy.EnemyType = _enemyType;
                    enemy.IsThrower = _isEnemyThrower;
                    enemy.EnemyId = ++_spawnedEnemyCounter;
                    enemy.IsDead = false;
                    // EnemyIndex holds the entry's position in the sorted list; LevelCompleted
                    // uses the lowest such value on screen to pick the resume point.
                    enemy.EnemyIndex = EnemyIndex = waveEnemiesList.IndexOf(currentWaveWaveEnemy);
                    // Throwers always face right; others take the entry's dir.
                    enemy.EnemyDirection = (enemy.IsThrower) ? DirectionTypes.Right : (DirectionTypes) waveEnemiesList[EnemyIndex].dir;
                    enemy.SetEnemyFeatures();
                    var spawnPos = waveEnemiesList[EnemyIndex++].sp;

                    // sp -2 picks point 4 or 5, -1 picks 1 or 2, 0 picks any of 1 to 5, and a
                    // positive value names the point directly; _spawnPosition always stores the
                    // 1-based point.
                    switch (spawnPos)
                    {
                        case (-2):
                            var destAsRight = UnityEngine.Random.Range(3, 5);
                            go.transform.position = SpawnPoses[destAsRight].position;
                            enemy._spawnPosition = destAsRight + 1;
                            break;
                        case (-1):
                            var destAsLeft = UnityEngine.Random.Range(0, 2);
                            go.transform.position = SpawnPoses[destAsLeft].position;
                            enemy._spawnPosition = destAsLeft + 1;
                            break;
                        case (0):
                            var destAsRandom = UnityEngine.Random.Range(0, 5);
                            go.transform.position = SpawnPoses[destAsRandom].position;
                            enemy._spawnPosition = destAsRandom + 1;
                            break;
                        default:
                            go.transform.position = SpawnPoses[spawnPos - 1].position;
                            enemy._spawnPosition = spawnPos;
                            break;
                    }

                    // If the game ended during this step, the enemy goes back to the pool instead
                    // of being activated.
                    if (GamePanelView.CurrentGameState == GameStates.AfterGame)
                    {
                        ObjectPoolManager.Recycle(go);
                        continue;
                    }

                    go.SetActive(true);

                    if (!_pouSmash.GamePanelView.SpawnedEnemiesDict.ContainsKey(_spawnedEnemyCounter))
                    {
                        _pouSmash.GamePanelView.SpawnedEnemiesDict.Add(_spawnedEnemyCounter, enemy);
                    }

                    FireEnemyInstantiated(enemy);

                    // One fixed step between spawns, so entries sharing a ca still appear one step
                    // apart.
                    yield return WaveManagerTimeline.WaitForSeconds(WaveManagerTimeline.fixedDeltaTime);
                }
                else if (!BossSpawn)
                {
                    var go = ObjectPoolManager.Spawn(enemyGameObject, _pouSmash.GamePanelView.EnemySpawnContainer);
                    go.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    go.transform.localScale = enemyGameObject.transform.localScale;
                    var boss = go.GetComponent<StandardBossBehaviour>();

                    if (_pouSmash.LevelController.CurrentLevel.id % 40 == 0)
                    {
                        go.transform.position = BossSpawnLocations[(int)_pouSmash.EpisodeController.CurrentEpisode - 1].position;
                    }
                    else
                    {
                        go.transform.position = BossSpawnLocationsForOrdinaryLevels[(int)_pouSmash.EpisodeController.CurrentEpisode - 1].position;
                    }

                    go.transform.rotation = Quaternion.identity;
                    go.SetActive(true);

                    FireBossInstantiated(boss);
                }
            }

            // Reached once the whole list has been processed; this lets FillSpawnListCoroutine
            // start the next wave.
            IsFillingSpawnlist = false;
        }

        /// <summary>
        /// Recomputes the killed count for a continue. Every non-civilian, non-boss enemy in waves
        /// before _waveId counts as killed and adds its chi, and so do those in wave _waveId placed
        /// before _oldestEnemyOnScreenIndex. Any boss entry in those waves, at any position in the
        /// current one, marks a boss to be spawned at wave start.
        /// </summary>
        private void EnemiesAreDeadInThePreviousWaves()
        {
            _pouSmash.GamePanelView.TotalKilledEnemyCountInLevel = 0;
            var tempEnemies = new List<EnemyDetails>();

            for (int i = 1; i <= _waveId; i++)
            {
                if (i < _waveId)
                {
                    for (int j = 0; j < _currentLevelWavesDict[i].waveEnemies.Count; j++)
                    {
                        if (!_currentLevelWavesDict[i].waveEnemies[j].CheckIsCivilian() && !_currentLevelWavesDict[i].waveEnemies[j].CheckIsBoss())
                        {
                            tempEnemies.Add(_currentLevelWavesDict[i].waveEnemies[j]);
                            _pouSmash.ChiEnergyController.GainedChiEnergyFromEnemies += _pouSmash.Enemies[(EnemyType)_currentLevelWavesDict[i].waveEnemies[j].eid].EnemyChiAmount;
                        }
                        if (_currentLevelWavesDict[i].waveEnemies[j].CheckIsBoss())
                        {
                            _bossSpawnFromPreviousWavesDuringContinue = true;
                        }
                    }
                }
                else if (i == _waveId)
                {
                    for (int j = 0; j < _currentLevelWavesDict[i].waveEnemies.Count; j++)
                    {
                        // j + 1 turns the 0-based index into the 1-based position the resume index
                        // uses.
                        if (j + 1 < _oldestEnemyOnScreenIndex && !_currentLevelWavesDict[i].waveEnemies[j].CheckIsCivilian() && !_currentLevelWavesDict[i].waveEnemies[j].CheckIsBoss())
                        {
                            tempEnemies.Add(_currentLevelWavesDict[i].waveEnemies[j]);
                            _pouSmash.ChiEnergyController.GainedChiEnergyFromEnemies += _pouSmash.Enemies[(EnemyType)_currentLevelWavesDict[i].waveEnemies[j].eid].EnemyChiAmount;
                        }
                        if (_currentLevelWavesDict[i].waveEnemies[j].CheckIsBoss())
                        {
                            _bossSpawnFromPreviousWavesDuringContinue = true;
                        }
                    }
                }
            }

            _pouSmash.GamePanelView.TotalKilledEnemyCountInLevel = tempEnemies.Count;
        }

        #region Events

        private void FireEnemyInstantiated(BaseEnemyBehaviour baseEnemyBehaviour)
        {
            if (EnemyInstantiated != null)
                EnemyInstantiated(baseEnemyBehaviour);
        }

        private void FireBossInstantiated(StandardBossBehaviour baseBossBehaviour)
        {
            if (BossInstantiated != null)
                BossInstantiated(baseBossBehaviour);
        }

        #endregion

        /// <summary>
        /// Moves the bar to the share of waves reached, for example wave 2 of 5 gives 0.4; without
        /// a loaded level dictionary the target is a full bar.
        /// </summary>
        public void MoveWaveIndicator(Action callback = null)
        {
            float target = 1f;

            if (_currentLevelWavesDict != null)
            {
                target = (float)CurrentWaveNumber / (float)_currentLevelWavesDict.Count;
            }

            MELRETRACoroutineController.StartChildCoroutine(MoveWaveIndicatorCoroutine(GamePanelView.CurrentGameType, target, 0.1f, true, callback));
        }
    }
}
