/*
 * Runs one game session from start to result: StartGame may wait for a tutorial popup, then
 * StartGameOperations opens pre-level popups, and PopupOnClosed starts the level or survival run
 * with OnStartGame as the callback. OnStartGame chains three coroutines: BeforeGame resets and
 * subscribes to enemy deaths, InGame counts enemies, fills the spawn list and polls until
 * CurrentGameState leaves InGame, and AfterGame clears the scene and opens the result popup or
 * cinematic. Kill counters, the static AllEnemiesAreKilled and WaveEnemiesAreKilled actions and
 * the static game state are shared with the wave, survival and level code. EnergyIsOverEvent and
 * AllEnemiesAreKilledEvent decide IsWin and call FinishLevel or FinishSurvival. Bad-connection
 * events pause and restore play while InGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PouSmashLibrary.Data.Helpers.Enums;

using Raldadex;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Scripts.Game.Manager;
using Assets.Scripts.Game.Behaviours;
using SRF;

using Assets.Scripts.Common;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.Enemy;
using Assets.Scripts.Game.LevelBg;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Game.Skills;

using Assets.Plugins.Raldadex;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// This class is responsible for actual game/level operations
    /// </summary>
    public class GamePanelView : PanelView
    {
        public Slider BottomRandomSpawnSlider;
        public WaveManager WaveManager;
        public SurvivalManager SurvivalManager;
        public BaseHeroBehaviour BaseHeroBehaviour;
        public SmashController SmashController;
        public BoxCollider2D AttackBorderCollider;
        public Transform BaseTransform;
        public Transform BossBars;
        public Transform EnemySpawnContainer;
        /// <summary>
        /// Their fillAmount values are set directly by SetAngerBarFillAmount and
        /// SetBossAttackTimerBarFillAmount, which do not clamp the amount.
        /// </summary>
        public Image BossAngerBarBackground, BossAttackTimerBarBackground;
        public RectTransform DoubleKillText;
        public Text ComboKillText;
        public RectTransform TripleKill;
        public RectTransform SurvivalNewRecordText;
        public LevelBgManager LevelBgManager;
        public ShieldView ShieldView;

        public Transform LeftBorder;
        public Transform RightBorder;
        public Transform BottomBorder;
        public Transform TopBorder;

        public Transform Aura;
        public Transform EnemyPositionDetector;

        public List<Transform> ArrowTargets;

        public List<SpellItem> SpellItemList;
        public List<SkillItem> SkillItemList;
        
        /// <summary>
        /// When true outside the Production environment, InGame waits one second and calls
        /// AllEnemiesAreKilledEvent directly, so the level ends as a win unless a civilian was
        /// clicked.
        /// </summary>
        [HideInInspector]
        public bool AutoFinishActive = false;
        [HideInInspector]
        public float DebugSpeedMultiplier = 1f;

        public float TempVal;
        /// <summary>
        /// AfterGame picks its boss branches on whether this is null; ClearBoss recycles it and
        /// sets it back to null.
        /// </summary>
        public StandardBossBehaviour SpawnedBoss;

        /// <summary>
        /// CheckEnemiesAreKilled compares this with WaveEnemyCount in normal games, or with
        /// SurvivalManager.NumberOfenemiesOnWave in survival; ResetGameVariables zeroes it.
        /// </summary>
        public int TotalKilledEnemyCountInWave;
        /// <summary>
        /// When this equals TotalEnemyCount in a normal game, CheckEnemiesAreKilled raises
        /// AllEnemiesAreKilled and skips the per-wave check.
        /// </summary>
        public int TotalKilledEnemyCountInLevel;

        // Action definitions
        public static Action AllEnemiesAreKilled;
        /// <summary>
        /// A plain static Action, not an event, so any code can assign or invoke it;
        /// CheckEnemiesAreKilled invokes it only when it is non-null.
        /// </summary>
        public static Action WaveEnemiesAreKilled;
        /// <summary>
        /// Raised only for GameTypes.Normal, from StartGame, with the episode and the current level
        /// id.
        /// </summary>
        public event Action<PouSmashLibrary.Data.Helpers.Enums.EpisodeTypes, int> GameStarting;
        public bool IsGamePaused;
        /// <summary>
        /// When true, StartGameOperations skips every pre-level popup and starts the level at once.
        /// </summary>
        public bool IsGameResumedWithChiOrAd;
        public static event Action<int> SkillUsed;
        public static event Action<bool> GamePausedEvent;
        /// <summary>
        /// Raised from EnemyDieAnimationCompleted, after the death animation, and before the kill
        /// checks run.
        /// </summary>
        public static event Action<StandardEnemyBehaviour> EnemyKilled;
        /// <summary>
        /// Raised by HitToEnemy on every hit, before damage is applied, whether or not the hit
        /// actually kills.
        /// </summary>
        public static event Action<StandardEnemyBehaviour, HitTypes> CreatureKilled;
        
        // Outer Variables - Get/Set
        public static GamePanelView Instance;
        /// <summary>
        /// Read as a copy by CollectAllEnemiesCurrentlyOnLevel; ResetGameVariables recycles every
        /// non-null value and then clears it.
        /// </summary>
        public Dictionary<int, StandardEnemyBehaviour> SpawnedEnemiesDict = new Dictionary<int, StandardEnemyBehaviour>();
        /// <summary>
        /// Static, so it is shared by every instance and by other classes; StartGameOperations,
        /// AfterGame, PopupOnClosed and EnergyIsOverEvent branch on it.
        /// </summary>
        public static GameTypes CurrentGameType { get; set; }
        
        /// <summary>
        /// InGame keeps polling while this is InGame; the bad-connection handlers only act in
        /// InGame.
        /// </summary>
        public static GameStates CurrentGameState { get; set; }

        public List<StandardEnemyBehaviour> SpawnedEnemies { get; set; }
        public List<BaseThrowableBehaviour> SpawnedThrowables = new List<BaseThrowableBehaviour>();
        public List<BaseDroppableBehaviour> SpawnedDroppables = new List<BaseDroppableBehaviour>();
        public int WaveEnemyCount { get; set; }
        public int CivilianCount { get; set; }
        public int TotalEnemyCount { get; set; }
        /// <summary>
        /// Filled by InitializeSpells from the user's spell amounts, keeping the first amount
        /// stored for each spell type.
        /// </summary>
        public Dictionary<PlayerSpellTypes, int> SpellAmountDict = new Dictionary<PlayerSpellTypes, int>();

        /// <summary>
        /// Slow and Stun are added when their spells start and removed when they end; Add is not
        /// guarded, so one type can appear more than once.
        /// </summary>
        public List<PlayerSpellTypes> ActiveSpells = new List<PlayerSpellTypes>();

        // Private variables
        private int _smashCounter;
        private Enemy _enemy;
        /// <summary>
        /// Holds the last enemy passed to HitToEnemy.
        /// </summary>
        private StandardEnemyBehaviour _standardEnemyBehaviour;
        private int _enemyCount;
        /// <summary>
        /// Kept so OnDisable can stop a running AfterGame before it opens popups for a panel that
        /// is no longer shown.
        /// </summary>
        private Coroutine _afterGameCoroutine;

        /// <summary>
        /// Reads PouSmash.Instance on every access instead of caching it.
        /// </summary>
        private PouSmash _pouSmash => PouSmash.Instance;

        #region Unity Methods

        private void Awake()
        {
            // Static access point; if several instances wake, the last one to wake wins.
            Instance = this;
        }

        private void Start()
        {
        }

        /// <summary>
        /// Each subscription made here is removed in OnDisable, so handlers are only attached while
        /// the panel is enabled.
        /// </summary>
        private void OnEnable()
        {
            CreaConnectionHelper.BadConnectionOccured += CreaConnectionHelper_BadConnectionOccured;
            CreaConnectionHelper.BadConnectionImproved += CreaConnectionHelper_BadConnectionImproved;
            BaseEnemyBehaviour.EnemyPassedBorder += EnemyPassedBorder;

            SlowTime.SlowTimeStartedOrEnded += this.SlowTime_SlowTimeStartedOrEnded;
            WhirlWind.WhirlWindStartedOrEnded += this.WhirlWind_WhirlWindStartedOrEnded;

            _pouSmash.ChiEnergyController.ArrangeEnergyBarUi();

            // In-game UI features are turned off while the panel is enabled and turned back on in
            // OnDisable.
            _pouSmash.CommonUiController.SetInGameUiFeatures(false);
            // Besides clearing spawned objects, this attaches EnergyIsOverEvent and
            // AllEnemiesAreKilledEvent when they are missing.
            ResetGameVariables();

            // Clears the connection flags so a pause state saved in an earlier session is never
            // restored into this one.
            _isBadConnectionOccured = false;
            _previousPauseStatus = false;
        }

        private void OnDisable()
        {
            CreaConnectionHelper.BadConnectionOccured -= CreaConnectionHelper_BadConnectionOccured;
            CreaConnectionHelper.BadConnectionImproved -= CreaConnectionHelper_BadConnectionImproved;

            if (BaseEnemyBehaviour.EnemyPassedBorder != null)
            {
                BaseEnemyBehaviour.EnemyPassedBorder -= EnemyPassedBorder;
            }

            SlowTime.SlowTimeStartedOrEnded -= this.SlowTime_SlowTimeStartedOrEnded;
            WhirlWind.WhirlWindStartedOrEnded -= this.WhirlWind_WhirlWindStartedOrEnded;

            // The health bar controller is checked for null before hiding the bar.
            if (_pouSmash.CommonUiController.BaseHealthController != null)
            {
                _pouSmash.CommonUiController.BaseHealthController.HideHealthBar();
            }

            // Resets the death count for the same level each time the panel is disabled.
            _pouSmash.LevelController.DeadCountInSameLevel = 0;
            _pouSmash.CommonUiController.SetInGameUiFeatures(true);
            _pouSmash.ChiEnergyController.ArrangeEnergyBarUi();
            _pouSmash.CommonUiController.InGameUiObjects.HideInGameUiObjects();

            // Stops AfterGame if it is still waiting on an animation timer.
            if (_afterGameCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_afterGameCoroutine);
                _afterGameCoroutine = null;
            }

            _pouSmash.AudioController.StopGameMusic(false);
        }

        private void Update()
        {
            if (CurrentGameState != GameStates.InGame)
            {
                return;
            }
        }

        /// <summary>
        /// Acts only once per outage and only while InGame; it saves the current pause state so a
        /// game the player had already paused stays paused after the connection improves.
        /// </summary>
        private void CreaConnectionHelper_BadConnectionOccured()
        {
            if (CurrentGameState != GameStates.InGame || _isBadConnectionOccured)
            {
                return;
            }

            Debug.LogError("GamePanelView -> CreaConnectionHelper_BadConnectionOccured");

            _previousPauseStatus = IsGamePaused;
            SetPauseStatus(true);
            _isBadConnectionOccured = true;
        }

        /// <summary>
        /// Runs only if this panel recorded an outage; it then restores the pause state saved by
        /// CreaConnectionHelper_BadConnectionOccured.
        /// </summary>
        private void CreaConnectionHelper_BadConnectionImproved()
        {
            if (CurrentGameState != GameStates.InGame || !_isBadConnectionOccured)
            {
                return;
            }

            Debug.LogError("GamePanelView -> CreaConnectionHelper_BadConnectionImproved");
            _isBadConnectionOccured = false;
            SetPauseStatus(_previousPauseStatus);
        }

        private bool _isBadConnectionOccured;
        private bool _previousPauseStatus;

        #endregion

        /// <summary>
        /// Entry point for a session; resumedWithChiOrAd is stored for StartGameOperations, which
        /// reads it to decide whether to skip popups.
        /// </summary>
        public void StartGame(bool resumedWithChiOrAd = false)
        {
            if (CurrentGameType == GameTypes.Normal)
            {
                FireGameStarting(_pouSmash.LevelController.Episode, _pouSmash.LevelController.CurrentLevel.id);
            }

            _pouSmash.AudioController.PlayGameMusic();

            IsGameResumedWithChiOrAd = resumedWithChiOrAd;

            _pouSmash.CommonUiController.InGameUiObjects.ShowInGameUiObjects();

            // If a tutorial popup will open, the start is deferred:
            // TutorialPopupOperationsCompleted runs StartGameOperations once the tutorial
            // finishes.
            if (CurrentGameType == GameTypes.Normal && _pouSmash.TutorialManager.CheckTutorialPopupWillOpen(_pouSmash.LevelController.CurrentLevel.id))
            {
                _pouSmash.TutorialManager.TutorialPopupOperationsCompleted += TutorialPopupOperationsCompleted;
            }
            else
            {
                StartGameOperations();
            }
        }

        private void StartGameOperations()
        {
            // Early tutorial levels skip the popups. For example, at step 2 on level 3 the level
            // starts directly, but level 4 at the same step goes through the popups.
            if (IsGameResumedWithChiOrAd || (CurrentGameType == GameTypes.Normal && _pouSmash.TutorialManager.CurrentTutorialStep <= TutorialSteps.TutorialStep2 && _pouSmash.LevelController.CurrentLevel.id < 4))
            {
                _pouSmash.LevelController.StartLevel(OnStartGame);
                return;
            }

            // Subscribed before any popup opens so PopupOnClosed sees its close; it is removed
            // when LoseParams closes and again in AfterGame.
            Nav.Popup.Closed += PopupOnClosed;

            if (CurrentGameType == GameTypes.Survival)
            {
                // Survival opens LoseParams directly when the user has a shield, otherwise
                // PowerUps first, which leads to LoseParams on close.
                Nav.Popup.Open(_pouSmash.UserData.DoesUserHaveShield() ? ContentType.LoseParams : ContentType.PowerUps);
            }
            else
            {
                // Start counters are recorded only for normal levels that go through the popup
                // path.
                _pouSmash.UserData.SetSameLevelStartAmount(_pouSmash.LevelController.CurrentLevel.id);
                _pouSmash.UserData.IncreaseTotalLevelStartAmount();

                if (_pouSmash.PurchaseController.ShouldOpenSinglePurchasePopup(_pouSmash.LevelController.CurrentLevel.id))
                {
                    Nav.Popup.OpenPopup(new SinglePurchasePopupParams(_pouSmash.PurchaseController.GetSinglePurchaseType(_pouSmash.LevelController.CurrentLevel.id)));
                }
                else
                {
                    // LoseParams is shown directly when the user has a shield, or during tutorial
                    // steps up to 6 on level ids below 9; otherwise PowerUps is shown.
                    Nav.Popup.Open(_pouSmash.UserData.DoesUserHaveShield() || (_pouSmash.TutorialManager.CurrentTutorialStep <= TutorialSteps.TutorialStep6 && _pouSmash.LevelController.CurrentLevel.id < 9) ? ContentType.LoseParams : ContentType.PowerUps);
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself so the deferred start runs only once per StartGame.
        /// </summary>
        private void TutorialPopupOperationsCompleted()
        {
            _pouSmash.TutorialManager.TutorialPopupOperationsCompleted -= TutorialPopupOperationsCompleted;
            StartGameOperations();
        }

        /// <summary>
        /// Changing the state ends InGame's polling loop, which then starts AfterGame on a later
        /// fixed update.
        /// </summary>
        public void FinishGame()
        {
            CurrentGameState = GameStates.AfterGame;
        }

        #region Coroutines

        // Game Sequence
        // BeforeGame -> InGame -> AfterGame
        // and in every state we can get bad connection and pause the operations until connection is improved

        IEnumerator BeforeGame()
        {
            // Enemy death notifications count toward the kill checks only between here and the
            // matching removal in AfterGame.
            BaseEnemyBehaviour.EnemyDeathCompleted += EnemyDieAnimationCompleted;
            CurrentGameState = GameStates.BeforeGame;
            // IsCivilianClicked is reset so AllEnemiesAreKilledEvent can report a win for this
            // game.
            IsCivilianClicked = false;
            ResetGameVariables();

            _pouSmash.GamePanelView.DestroyAllChildrenOnEnemySpawnContainer();

            // Waits one fixed step after the reset and container cleanup before InGame begins.
            yield return new WaitForFixedUpdate();

            // InGame runs as its own child coroutine and is not awaited here.
            MELRETRACoroutineController.StartChildCoroutine(InGame());

            yield break;
        }

        IEnumerator InGame()
        {
            CurrentGameState = GameStates.InGame;

            if (AutoFinishActive && ClientEnvironmentController.Instance.ClientEnvironment != ClientEnvironment.Production)
            {
                yield return new WaitForSeconds(1);

                // The wave data is filled before the win is raised, so code that reads it still
                // finds it.
                WaveManager.FillLevelWavesDict();
                AllEnemiesAreKilledEvent();
            }
            else
            {
                if (CurrentGameType == GameTypes.Normal)
                {
                    // Only non-civilian, non-boss enemies count toward the total. For example, a
                    // wave of 5 with 1 civilian plus a wave of 3 with 1 boss gives 4 + 2 = 6.
                    // Survival leaves TotalEnemyCount unchanged.
                    TotalEnemyCount = 0;
                    TotalKilledEnemyCountInLevel = 0;
                    
                    foreach (var wave in _pouSmash.LevelWaves[_pouSmash.LevelController.CurrentLevel.id])
                    {
                        TotalEnemyCount += wave.Value.waveEnemies.Count(e => !e.CheckIsCivilian() && !e.CheckIsBoss() );
                    }
                }

                SmashController.Instance.SetSmashStatus(false);
                WaveManager.FillSpawnList(CurrentGameType);
            }

            // Polls once per fixed update until something such as FinishGame changes the state.
            while (CurrentGameState == GameStates.InGame)
            {
                yield return new WaitForFixedUpdate();
            }

            // The handle is stored so OnDisable can stop AfterGame.
            _pouSmash.CommonUiController.PauseButton.gameObject.SetActive(false);
            _afterGameCoroutine = MELRETRACoroutineController.StartChildCoroutine(AfterGame());

            yield break;
        }

        IEnumerator AfterGame()
        {
            // Restores normal time because the WaitForSeconds calls below use scaled time and
            // would not finish while time is stopped.
            Time.timeScale = 1f;
            
            if (_pouSmash.UserData.DoesUserHaveShield())
            {
                _pouSmash.GamePanelView.ShieldView.EnableShield(false);
            }

            // Deaths completed after this point no longer raise EnemyKilled or run the kill
            // checks.
            BaseEnemyBehaviour.EnemyDeathCompleted -= EnemyDieAnimationCompleted;

            // On a loss with a boss present, the boss victory animation plays before the scene is
            // cleared.
            if (!IsWin && PouSmash.Instance.GamePanelView.SpawnedBoss != null)
            {
                SpawnedBoss.PlayVictoryAnimation();     // Boss victory animation
                yield return new WaitForSeconds(5);     // Wait some time for animation completion before clearing the scene.
            }

            // Bosses are left in place (includeBosses is false) so the defeat animations below can
            // still play on SpawnedBoss.
            ClearAllEnemiesCurrentlyOnLevel(true, includeDroppables: true);

            // Also re-attaches EnergyIsOverEvent and AllEnemiesAreKilledEvent, which removed
            // themselves when they fired, ready for the next game.
            ResetGameVariables();

            // cinematic spawned from here
            Nav.Popup.Closed -= PopupOnClosed;
            // Resets the wave manager's boss spawn flag before the result branches run.
            WaveManager.BossSpawn = false;
            yield return new WaitForFixedUpdate();
            
            // Branch order matters: bonus levels are handled first and never reach the survival or
            // boss branches. The cinematic name is built from the episode number, so episode 2
            // gives "Episode2AfterBonus"; Enum.Parse throws if no such member exists.
            if (IsWin && _pouSmash.LevelController.IsBonusLevel())
            {
                Nav.Popup.Closed += AfterBonusCinematicPopupOnClosed;
                Nav.Popup.OpenPopup(new CinematicPopupParams((CinematicType) Enum.Parse(typeof(CinematicType), "Episode" + (int) _pouSmash.EpisodeController.CurrentEpisode + "AfterBonus")));
            }
            else if (!IsWin && _pouSmash.LevelController.IsBonusLevel())
            {
                // Clears civilians again before the game-over popup, which opens only when the
                // game is not paused.
                ClearAllEnemiesCurrentlyOnLevel(true);
                
                if(!IsGamePaused)
                    Nav.Popup.Open(new GameOverParams("GAME OVER", "You Failed !"), true);
            }
            else if (CurrentGameType == GameTypes.Survival && !IsGamePaused)
            {
                // Survival shows its own game-over popup; a paused survival game shows nothing.
                Nav.Popup.Open(ContentType.SurvivalGameOverParams);
            }
            else if (CurrentGameType == GameTypes.Survival && IsGamePaused)
            {
            }
            else if (IsWin && PouSmash.Instance.GamePanelView.SpawnedBoss == null)  // No boss spawned in level
            {
                Nav.Popup.Open(new VictoryParams("SUCCESS", "Level Completed !"), true);
            }

            // Did our boss enter the level and player won the level ?
            else if (IsWin && PouSmash.Instance.GamePanelView.SpawnedBoss != null)
            {
                // Level ids that are multiples of 40, such as 40 or 80, get the long defeat
                // animation and an after-boss cinematic; a level such as 39 takes the short path.
                if (_pouSmash.LevelController.CurrentLevel.id % 40 == 0)      // It is episode boss level, has bigger battle animation.
                {
                    float waitTime = 5;
                    SpawnedBoss.PlayDefeatAnimation();                      // Boss defeated animation
                    
                    yield return new WaitForSeconds(waitTime);                        // Wait some time for animation completion before passing to next steps

                    // The victory popup opens from AfterBossCinematicPopupOnClosed once the
                    // cinematic closes.
                    Nav.Popup.Closed += AfterBossCinematicPopupOnClosed;
                    Nav.Popup.OpenPopup(new CinematicPopupParams((CinematicType) Enum.Parse(typeof(CinematicType), "Episode" + (int) PouSmash.Instance.EpisodeController.CurrentEpisode + "AfterBoss")));
                }
                else    // It is regular boss battle level.
                {
                    SpawnedBoss.PlayShortDefeatAnimation();

                    // The wait comes from the ShortDefeated animation length. AfterGame does not
                    // wait for it, so the music stops and the buttons are arranged before the
                    // victory popup appears.
                    float waitTime = SpawnedBoss.GetComponent<EnemyAnimations>().GetActualAnimationWaitTime("ShortDefeated");
                    MELRETRACoroutineController.DoAfterGivenTime(waitTime, () =>
                    {
                        Nav.Popup.Open(new VictoryParams("SUCCESS", "Level Completed !"), true);
                    });
                }
            }
            else if (!IsWin && PouSmash.Instance.GamePanelView.SpawnedBoss != null)
            {
                // Boss loss: civilians are cleared again, and the game-over popup opens only when
                // the game is not paused.
                ClearAllEnemiesCurrentlyOnLevel(true);
                if(!IsGamePaused)
                    Nav.Popup.Open(new GameOverParams("GAME OVER", "You Failed !"), true);
            }
            else 
            {
                if(!IsGamePaused)
                    Nav.Popup.Open(new GameOverParams("GAME OVER", "You Failed !"), true);
            }

            // Runs after whichever branch was taken.
            _pouSmash.AudioController.StopGameMusic(true);

            _pouSmash.CommonUiController.ArrangeGameButtons(false);
        }              
        
        /// <summary>
        /// Closed fires for every popup, so only the cinematic popup's close is handled, and the
        /// handler then unsubscribes itself.
        /// </summary>
        void AfterBossCinematicPopupOnClosed(ContentType contentType)
        {
            if (contentType == ContentType.CinematicPopup)
            {

                Nav.Popup.Closed -= AfterBossCinematicPopupOnClosed;
                Nav.Popup.Open(new VictoryParams("SUCCESS", "Level Completed !"), true);
 
            }
        }
        
        void AfterBonusCinematicPopupOnClosed(ContentType contentType)
        {
            if (contentType == ContentType.CinematicPopup)
            {
                Nav.Popup.Closed -= AfterBonusCinematicPopupOnClosed;

                if (_pouSmash.LevelController.NextLevelClicked)
                {
                    // Continues to the level after the last played one, by id in the Levels
                    // collection.
                    _pouSmash.LevelController.CurrentLevel = _pouSmash.Levels[_pouSmash.LastPlayedLevelId + 1];
                    _pouSmash.LevelController.OpenLevel(false);
                }
                else
                {
                    // Subscribed before ChangePanel so the WorldMap open is caught;
                    // OnWorldMapOpened then shows the episode map and unsubscribes itself.
                    Nav.Panel.Opened += OnWorldMapOpened;
                    Nav.Panel.ChangePanel(ContentType.WorldMap);
                }
            }
        }

        void OnWorldMapOpened(ContentType contentType)
        {
            if (contentType == ContentType.WorldMap)
            {
                Nav.Panel.Opened -= OnWorldMapOpened;
                _pouSmash.MapPanelView.ShowEpisodeMap();
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles standard touch on enemy
        /// </summary>
        /// <param name="standardEnemyBehaviour"></param>
        /// <param name="hitType"></param>
        public bool HitToEnemy(StandardEnemyBehaviour standardEnemyBehaviour, HitTypes hitType)
        {
            // CreatureKilled fires before TakeDamage; the return value is whatever TakeDamage
            // reports for this hit.
            FireCreatureKilled(standardEnemyBehaviour, hitType);

            this._standardEnemyBehaviour = standardEnemyBehaviour;
            return standardEnemyBehaviour.TakeDamage(hitType);
        }

        /// <summary>
        /// Receives enemy death notifications from standardEnemyBehaviours currently in the scene.
        /// </summary>
        /// <param name="standardEnemyBehaviour">StandardEnemyBehaviour object that dispatches event notification</param>
        private void EnemyDieAnimationCompleted(StandardEnemyBehaviour standardEnemyBehaviour)
        {
            // Runs only while subscribed between BeforeGame and AfterGame, and uses the current
            // game type for the check.
            FireEnemyKilled(standardEnemyBehaviour);
            CheckEnemiesAreKilled(CurrentGameType);
        }

        /// <summary>
        /// In a normal game the level total is checked first. With TotalEnemyCount 6 and 6 kills,
        /// AllEnemiesAreKilled fires and the method returns; with 4 kills and WaveEnemyCount 4, the
        /// wave indicator moves and WaveEnemiesAreKilled fires.
        /// </summary>
        public void CheckEnemiesAreKilled(GameTypes gameType)
        {
            var currentWaveNumber = WaveManager.CurrentWaveNumber;

            if (gameType == GameTypes.Survival)
            {
                if (_pouSmash.GamePanelView.SurvivalManager.NumberOfenemiesOnWave == TotalKilledEnemyCountInWave && WaveEnemiesAreKilled != null)
                {
                    WaveEnemiesAreKilled();
                }
            }
            else 
            {
                if (TotalEnemyCount == TotalKilledEnemyCountInLevel)
                {
                    if (AllEnemiesAreKilled != null)
                    {
                        AllEnemiesAreKilled();
                    }

                    return;
                }

                // The wave event fires only if the current wave number is a key in this level's
                // waves.
                if (_pouSmash.LevelWaves[_pouSmash.LevelController.CurrentLevel.id].ContainsKey(currentWaveNumber) && WaveEnemyCount == TotalKilledEnemyCountInWave)
                {
                    WaveManager.MoveWaveIndicator(null);
                 
                    if (WaveEnemiesAreKilled != null)
                    {
                        WaveEnemiesAreKilled();
                    }
                }
            }
        }

        /// <summary>
        /// Always returns a new list, so callers can change it without touching SpawnedEnemiesDict;
        /// when civilians are excluded, entries with IsActuallyFriend are removed.
        /// </summary>
        public List<StandardEnemyBehaviour> CollectAllEnemiesCurrentlyOnLevel(bool includeCivilians = false)
        {
            List<StandardEnemyBehaviour> standardEnemyBehaviours = new List<StandardEnemyBehaviour>();

            if (includeCivilians)
            {
                standardEnemyBehaviours = SpawnedEnemiesDict.Values.ToList();
            }
            else
            {
                standardEnemyBehaviours = SpawnedEnemiesDict.Values.ToList();
                standardEnemyBehaviours.RemoveAll(behaviour => behaviour.IsActuallyFriend);
            }
            return standardEnemyBehaviours;
        }

        /// <summary>
        /// Returns objects to the pool. Enemies are iterated from the copied list, so the
        /// dictionary is not changed during the loop.
        /// </summary>
        public void ClearAllEnemiesCurrentlyOnLevel(bool includeCivilians = false, bool includeBosses = false, bool includeThrowables = true, bool includeDroppables = true)
        {
            List<StandardEnemyBehaviour> standardEnemyBehaviours = CollectAllEnemiesCurrentlyOnLevel(includeCivilians);

            foreach (StandardEnemyBehaviour standardEnemyBehaviour in standardEnemyBehaviours)
            {
                // Entries whose objects were destroyed compare equal to null in Unity and are
                // skipped.
                if (standardEnemyBehaviour == null) continue;
                
                ObjectPoolManager.Recycle(standardEnemyBehaviour.gameObject);
            }

            // Bosses are cleared only on request, through ClearBoss, which also nulls SpawnedBoss.
            if (includeBosses)
            {
                ClearBoss();
            }
            
            if (includeThrowables)
            {
                foreach (var throwable in SpawnedThrowables)
                {
                    if (throwable == null) continue;
                    
                    ObjectPoolManager.Recycle(throwable.gameObject);
                }
            }
            
            if (includeDroppables)
            {
                foreach (var droppable in SpawnedDroppables)
                {
                    if (droppable == null) continue;

                    ObjectPoolManager.Recycle(droppable.gameObject);
                }
            }
        }

        public void ClearBoss()
        {
            if (SpawnedBoss != null)
            {
                ObjectPoolManager.Recycle(SpawnedBoss.gameObject);
                SpawnedBoss = null;
            }
        }

        public bool CheckIfSpellIsActive(PlayerSpellTypes playerSpell)
        {
            return ActiveSpells.Contains(playerSpell);
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Attaches the end-of-game handlers when missing, recycles every tracked enemy, throwable
        /// and droppable, empties the collections, refills the base health and zeroes the wave and
        /// kill counters.
        /// </summary>
        private void ResetGameVariables()
        {
            ActiveSpells.Clear();

            // Attaches only when no handler is present; EnergyIsOverEvent removes itself when it
            // fires, so the next reset attaches it again.
            if (BaseHealthController.EnergyIsOver == null)
            {
                BaseHealthController.EnergyIsOver += EnergyIsOverEvent;
            }

            // Same pattern: AllEnemiesAreKilledEvent unsubscribes itself, and this attaches it
            // again only if the action is then empty.
            if (AllEnemiesAreKilled == null)
            {
                AllEnemiesAreKilled += AllEnemiesAreKilledEvent;
            }
           
            if (SpawnedEnemiesDict.Count > 0)
            {
                // Iterates a snapshot of the values rather than the dictionary itself.
                List<StandardEnemyBehaviour> orderSequence = SpawnedEnemiesDict.Values.ToList();

                for (int i = 0; i < orderSequence.Count; i++)
                {
                    if (orderSequence[i] != null)
                    {
                        ObjectPoolManager.Recycle(orderSequence[i].gameObject);
                    }
                }
            }

            if (SpawnedThrowables.Count > 0)
            {
                // Walks from the end of the list; null entries, or entries whose gameObject is
                // null, are skipped.
                for (int i = SpawnedThrowables.Count - 1; i >= 0; i--)
                {
                    if (SpawnedThrowables[i] != null && SpawnedThrowables[i].gameObject != null)
                    {
                        ObjectPoolManager.Recycle(SpawnedThrowables[i].gameObject);
                    }
                }
            }

            if (SpawnedDroppables.Count > 0)
            {
                for (int i = SpawnedDroppables.Count - 1; i >= 0; i--)
                {
                    if (SpawnedDroppables[i] != null && SpawnedDroppables[i].gameObject != null)
                    {
                        ObjectPoolManager.Recycle(SpawnedDroppables[i].gameObject);
                    }
                }
            }

            // Creates the collection if it is null, otherwise empties it, so later code can assume
            // it exists.
            if (SpawnedEnemiesDict == null)
                SpawnedEnemiesDict = new Dictionary<int, StandardEnemyBehaviour>();
            else
                SpawnedEnemiesDict.Clear();

            if (SpawnedEnemies == null)
                SpawnedEnemies = new List<StandardEnemyBehaviour>();
            else
                SpawnedEnemies.Clear();

            SpawnedThrowables.Clear();
            SpawnedDroppables.Clear();

            // Shows the health bar and refills energy so each game starts at full base health.
            _pouSmash.CommonUiController.BaseHealthController.ShowHealthBar();
            _pouSmash.CommonUiController.BaseHealthController.FullEnergy();

            _pouSmash.GamePanelView.TotalKilledEnemyCountInLevel = 0;
            _pouSmash.GamePanelView.TotalKilledEnemyCountInWave = 0;

            // The wave counter and spawn-filling flag are reset before InGame fills a new spawn
            // list.
            _pouSmash.GamePanelView.WaveManager.CurrentWaveNumber = 0;
            _pouSmash.GamePanelView.WaveManager.IsFillingSpawnlist = false;

            _pouSmash.LevelController.IsSurvivalLevelRestarted = false;
            _pouSmash.CommonUiController.InGameUiObjects.WaveBar.fillAmount = 0f;

            _smashCounter = 0;
            LevelBgManager.StopShakeScreen();
        }

        /// <summary>
        /// Closing PowerUps opens LoseParams; closing LoseParams starts the level or survival run
        /// and unsubscribes; closing the single-purchase popup leads to the same shield or tutorial
        /// choice as StartGameOperations.
        /// </summary>
        private void PopupOnClosed(ContentType contentType)
        {
            if (contentType == ContentType.LoseParams)
            {
                if (CurrentGameType == GameTypes.Normal)
                {
                    Nav.Popup.Closed -= PopupOnClosed;

                    _pouSmash.LevelController.StartLevel(OnStartGame);
                }
                else if (CurrentGameType == GameTypes.Survival)
                {
                    Nav.Popup.Closed -= PopupOnClosed;

                    // Survival restarts with the level id kept by SurvivalManager.
                    _pouSmash.LevelController.StartSurvival(PouSmash.Instance.GamePanelView.SurvivalManager.LevelID, OnStartGame);
                }
            }
            else if (contentType == ContentType.PowerUps)
                {
                    Nav.Popup.Open(ContentType.LoseParams);
                }     
            
            // This is for refusal of MegaBoosters buy (BACK BUTTON) -> Activate shield/power up part without refusing the level start.
            // So we can proceed to the level without buying megaBoosters
            else if (contentType == ContentType.LevelStartSinglePurchasePopup)
            {
                Nav.Popup.Open(_pouSmash.UserData.DoesUserHaveShield() || (_pouSmash.TutorialManager.CurrentTutorialStep <= TutorialSteps.TutorialStep6 && _pouSmash.LevelController.CurrentLevel.id < 9) ? ContentType.LoseParams : ContentType.PowerUps);
            }
        }

        /// <summary>
        /// Passed to StartLevel and StartSurvival as their completion callback; it starts the
        /// BeforeGame coroutine.
        /// </summary>
        public void OnStartGame()
        {
            MELRETRACoroutineController.StartChildCoroutine(BeforeGame());
        }

        /// <summary>
        /// Does nothing when the status is unchanged, so GamePausedEvent fires only on real
        /// changes. Otherwise it pauses or resumes the "Enemy" clock.
        /// </summary>
        public void SetPauseStatus(bool isPaused)
        {
            if (IsGamePaused == isPaused)
            {
                return;
            }

            IsGamePaused = isPaused;

            if (isPaused)
            {
                _pouSmash.TimeKeeper.Clock("Enemy").paused = true;
            }
            else
            {
                _pouSmash.TimeKeeper.Clock("Enemy").paused = false;
            }

            if (GamePausedEvent != null)
            {
                GamePausedEvent(isPaused);
            }
        }

        /// <summary>
        /// Destroys the container's children only when there are any.
        /// </summary>
        public void DestroyAllChildrenOnEnemySpawnContainer()
        {
            if (EnemySpawnContainer.childCount>0)
            {
                EnemySpawnContainer.DestroyChildren();
            }
        }

        #endregion
        #region Action Firings

        private void FireGameStarting(EpisodeTypes episodeType, int levelId)
        {
            if (GameStarting != null)
            {
                GameStarting(episodeType, levelId);
            }
        }

        /// <summary>
        /// Public so other code can report skill use through the static SkillUsed event.
        /// </summary>
        public void FireSkillUsed(int skillId)
        {
            if (SkillUsed != null)
            {
                SkillUsed(skillId);
            }
        }

        private void FireEnemyKilled(StandardEnemyBehaviour standardEnemyBehaviour)
        {
            if (EnemyKilled != null)
            {
                EnemyKilled(standardEnemyBehaviour);
            }
        }

        private void FireCreatureKilled(StandardEnemyBehaviour standardEnemyBehaviour, HitTypes hitType)
        {
            if (CreatureKilled != null)
            {
                CreatureKilled(standardEnemyBehaviour, hitType);
            }
        }

        #endregion

        /// <summary>
        /// BossBars is shown and hidden by these two methods.
        /// </summary>
        public void EnableBossBars()
        {
            BossBars.gameObject.SetActive(true);
        }

        public void DisableBossBars()
        {
            BossBars.gameObject.SetActive(false);
        }

        public void SetAngerBarFillAmount(float amount)
        {
            BossAngerBarBackground.fillAmount = amount;
        }

        public void SetBossAttackTimerBarFillAmount(float amount)
        {
            BossAttackTimerBarBackground.fillAmount = amount;
        }

        void EnemyPassedBorder()
        {
        }

        #region EventHandlers

        /// <summary>
        /// Unsubscribes first so a repeated invoke does nothing. Without a civilian click it is a
        /// win, and FinishLevel waits for the wave indicator animation's callback; with a civilian
        /// click the level is lost at once.
        /// </summary>
        void AllEnemiesAreKilledEvent()
        {
            AllEnemiesAreKilled -= AllEnemiesAreKilledEvent;
            
            if (IsCivilianClicked == false)
            {
                IsWin = true;
                
                WaveManager.MoveWaveIndicator(
                    () =>
                    {
                        _pouSmash.LevelController.FinishLevel(LevelResults.Win);
                    });
            }
            else
            {
                IsWin = false;
                _pouSmash.LevelController.FinishLevel(LevelResults.Lose);
            }

           _pouSmash.CommonUiController.PauseButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Runs once until re-attached; it marks a loss and ends a normal level or a survival run,
        /// depending on the game type.
        /// </summary>
        void EnergyIsOverEvent()
        {
            BaseHealthController.EnergyIsOver -= EnergyIsOverEvent;
           
            IsWin = false;

            if (CurrentGameType == GameTypes.Normal)
            {
                _pouSmash.LevelController.FinishLevel(LevelResults.Lose);
            }
            else if (CurrentGameType == GameTypes.Survival)
            {
                _pouSmash.LevelController.FinishSurvival();
            }
        }
        #endregion

        /// <summary>
        /// Only adds spell types not already present, so a second call does not update existing
        /// amounts.
        /// </summary>
        public void InitializeSpells()
        {
            foreach (var userSpell in _pouSmash.UserData.UserSpells)
            {
                if (!SpellAmountDict.ContainsKey(userSpell.Key))
                {
                    SpellAmountDict.Add(userSpell.Key, userSpell.Value.amount);
                }
            }
        }

        /// <summary>
        /// Set by the end-of-game handlers and read by AfterGame to choose the result branch.
        /// </summary>
        public bool IsWin { get; set; }
        /// <summary>
        /// Reset to false in BeforeGame; when true, clearing all enemies counts as a loss.
        /// </summary>
        public bool IsCivilianClicked { get; set; }

        /// <summary>
        /// Started adds Slow to ActiveSpells; ended removes a single occurrence, or logs a warning
        /// if none is present.
        /// </summary>
        private void SlowTime_SlowTimeStartedOrEnded(bool startedOrEnded)
        {
            if (startedOrEnded)
                ActiveSpells.Add(PlayerSpellTypes.Slow);
            else
            {
                if (ActiveSpells.Contains(PlayerSpellTypes.Slow))
                    ActiveSpells.Remove(PlayerSpellTypes.Slow);
                else
                    Debug.LogWarning("SLOW TIME IS NOT ACTIVE!!");
            }
        }

        /// <summary>
        /// The whirlwind spell is tracked in ActiveSpells as PlayerSpellTypes.Stun.
        /// </summary>
        private void WhirlWind_WhirlWindStartedOrEnded(bool startedOrEnded)
        {
            if (startedOrEnded)
                ActiveSpells.Add(PlayerSpellTypes.Stun);
            else
            {
                if (ActiveSpells.Contains(PlayerSpellTypes.Stun))
                    ActiveSpells.Remove(PlayerSpellTypes.Stun);
                else
                    Debug.LogWarning("WHIRLWIND IS NOT ACTIVE");
            }
        }

        private void ArrangeSkillSpellItems()
        {
        }
    }
}
