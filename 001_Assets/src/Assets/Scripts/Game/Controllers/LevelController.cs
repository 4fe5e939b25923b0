/*
 * Drives a play from opening to result. OpenLevel or OpenSurvivalLevel sets the game type and
 * episode, prepares waves, coefficients and backgrounds, and switches to the game panel, whose
 * opened event starts the game. StartLevel or StartSurvival sends a start request; on a 200 answer
 * it resets the clock, raises the started event and runs the caller's callback once. FinishLevel
 * or FinishSurvival sends the result, guarded by _isFinishing against a second finish, and the
 * answer updates local progress, raises the completed event and ends the game.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.FinishSurvivalData;
using Assets.Scripts.DTOs.LevelCoefficientsData;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using BestHTTP;
using LitJson;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using JsonReader = LitJson.JsonReader;

namespace Assets.Scripts.Game.Controllers
{
    /// <summary>
    /// Opens, starts and finishes story levels, bonus levels and survival runs, and tells the rest of the game.
    /// </summary>
    public class LevelController : MonoBehaviour
    {
        /// <summary>
        /// These events are static, so listeners subscribe without a reference to this controller;
        /// LevelCompleted passes, in order, the result, episode, level id, stars, chi reward, base
        /// health, played seconds and whether a civilian was smashed.
        /// </summary>
        public static Action<EpisodeTypes, int> LevelStarted;
        public static Action<LevelResults, EpisodeTypes, int, int, int, int, float, bool> LevelCompleted;
        public static Action<EpisodeTypes> SurvivalStarted;
        public static Action<EpisodeTypes, int, float, int> SurvivalCompleted;
        /// <summary>
        /// Raised only when a level opens through OpenLevel(true), with the level id and that
        /// level's entry from LevelWaves.
        /// </summary>
        public static Action<int, Dictionary<int, Wave>> PassedNextLevel;

        public LevelDTO CurrentLevel { get; set; }
        public EpisodeTypes Episode { get; private set; }
        /// <summary>
        /// Keyed by enemy type id; it is rebuilt on every open and stays empty in survival.
        /// </summary>
        public Dictionary<int, CoefficientsDTO> EnemyCoefficients { get; private set; } = new Dictionary<int, CoefficientsDTO>();
        public int DeadCountInSameLevel { get; set; }
        public bool IsSurvivalLevelRestarted { get; set; }
        public bool NextLevelClicked { get; set; }

        /// <summary>
        /// Seconds since the last successful start request; a continue after a loss in a story
        /// level keeps the earlier start time.
        /// </summary>
        public float LevelPlayedTime
        {
            get { return Time.time - _levelStartTime; }
        }

        private readonly List<LevelItemView> _levelItemViews = new List<LevelItemView>();
        private float _levelStartTime;
        /// <summary>
        /// Set when a finish begins, so a second finish call is ignored; a new start or a failed
        /// finish answer clears it so the finish can be retried.
        /// </summary>
        private bool _isFinishing;
        private int _finishedSurvivalScore;
        private LevelResults _levelResult;
        private Action _onStarted;

        private PouSmash _pouSmash => PouSmash.Instance;

        /// <summary>
        /// Only story plays count; a level id above 500 marks a bonus level, so 501 is a bonus
        /// level and 500 is not.
        /// </summary>
        public bool IsBonusLevel()
        {
            return GamePanelView.CurrentGameType != GameTypes.Survival && CurrentLevel != null && CurrentLevel.id > 500;
        }

        #region Open

        /// <summary>
        /// Loads CurrentLevel's waves and backgrounds, opens the game panel and starts the game.
        /// </summary>
        public void OpenLevel(bool isNextLevel)
        {
            NextLevelClicked = isNextLevel;
            // Set before the IsBonusLevel check below, which reads the game type; after a survival
            // run, that check would otherwise report false.
            GamePanelView.CurrentGameType = GameTypes.Story;
            Episode = _pouSmash.EpisodeController.CurrentEpisode;

            if (IsBonusLevel())
            {
                _pouSmash.GetEpisodeBonusLevelWaves(CurrentLevel.id);
                // A bonus level is fought against the next episode's enemies (WaveManager takes them from there).
                _pouSmash.AssetBundleController.LoadEnemyPrefabs(Episode + 1);
            }
            else
            {
                _pouSmash.GetEpisodeLevelWaves(CurrentLevel.id);
            }

            // A fresh dictionary on each open keeps the previous level's factors from carrying
            // over; when an eid repeats, its last entry wins.
            EnemyCoefficients = new Dictionary<int, CoefficientsDTO>();
            if (CurrentLevel.coefficients != null)
            {
                foreach (var coefficient in CurrentLevel.coefficients)
                {
                    EnemyCoefficients[coefficient.eid] = coefficient;
                }
            }

            if (isNextLevel && PassedNextLevel != null)
            {
                PassedNextLevel(CurrentLevel.id, _pouSmash.LevelWaves[CurrentLevel.id]);
            }

            // The backgrounds get the episode, the level id, whether the level ends its episode
            // and whether it is a bonus level.
            _pouSmash.GamePanelView.LevelBgManager.AssignAllLevelTextures((int)Episode, CurrentLevel.id,
                PousmashUtil.IsEndOfEpisode(CurrentLevel.id), IsBonusLevel());

            OpenGamePanel();
        }

        public void OpenSurvivalLevel()
        {
            NextLevelClicked = false;
            GamePanelView.CurrentGameType = GameTypes.Survival;
            Episode = _pouSmash.EpisodeController.CurrentEpisode;
            EnemyCoefficients = new Dictionary<int, CoefficientsDTO>();

            _pouSmash.GamePanelView.LevelBgManager.AssignAllLevelTextures((int)Episode, 1, false);

            OpenGamePanel();
        }

        /// <summary>
        /// The level after the current one; after a bonus level, the one after the last story level played.
        /// </summary>
        public void NextLevel()
        {
            // Example: after bonus level 501 with LastPlayedLevelId 20 the next level is 21; after
            // story level 7 it is 8.
            int nextLevelId = (IsBonusLevel() ? _pouSmash.LastPlayedLevelId : CurrentLevel.id) + 1;

            CurrentLevel = _pouSmash.Levels[nextLevelId];
            OpenLevel(true);
        }

        private void OpenGamePanel()
        {
            // Subscribed before the panel change, so an Opened event raised during ChangePanel
            // still reaches the handler.
            Nav.Panel.Opened += GamePanel_Opened;
            Nav.Panel.ChangePanel(ContentType.GamePanel);
        }

        private void GamePanel_Opened(ContentType contentType)
        {
            if (contentType != ContentType.GamePanel)
            {
                return;
            }

            // Unsubscribes on the first game panel open, so one OpenGamePanel call starts the game
            // once; events from other panels are ignored and keep the subscription in place.
            Nav.Panel.Opened -= GamePanel_Opened;
            _pouSmash.GamePanelView.StartGame();
        }

        public void RegisterLevelItemView(LevelItemView levelItemView)
        {
            if (!_levelItemViews.Contains(levelItemView))
            {
                _levelItemViews.Add(levelItemView);
            }
        }

        public void UnRegisterLevelItemView(LevelItemView levelItemView)
        {
            _levelItemViews.Remove(levelItemView);
        }

        #endregion

        #region Start

        public void StartLevel(Action onLevelStarted)
        {
            // Stored before the request, because only the answer's handler runs it.
            _onStarted = onLevelStarted;
            string spellList = GetSpellList();

            if (IsBonusLevel())
            {
                LogicRequestHelper.StartBonusLevel(spellList, OnStartLevelRequestFinished);
            }
            else
            {
                LogicRequestHelper.StartLevel(CurrentLevel.id, (int)Episode, spellList, OnStartLevelRequestFinished);
            }
        }

        private void OnStartLevelRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            // After a failed answer nothing below runs: the clock is not reset, no event is
            // raised, and the callback stays unrun until the next start replaces it.
            if (!IsRequestSuccessful("StartLevel", response))
            {
                return;
            }

            // A continue after a loss goes on with the same level's clock.
            if (!_pouSmash.GamePanelView.IsGameResumedWithChiOrAd)
            {
                _levelStartTime = Time.time;
            }

            _isFinishing = false;

            if (LevelStarted != null)
            {
                LevelStarted(Episode, CurrentLevel.id);
            }

            InvokeStarted();
        }

        public void StartSurvival(int levelId, Action onSurvivalStarted)
        {
            _onStarted = onSurvivalStarted;
            // Every run (a restart from the ending popup too) starts at wave 0 with no score.
            _pouSmash.GamePanelView.SurvivalManager.ResetSurvivalData();
            LogicRequestHelper.StartSurvival((int)Episode, GetSpellList(), OnStartSurvivalRequestFinished);
        }

        private void OnStartSurvivalRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (!IsRequestSuccessful("StartSurvival", response))
            {
                return;
            }

            // Survival always restarts the clock; the continue rule of story levels doesn't apply
            // here.
            _levelStartTime = Time.time;
            _isFinishing = false;

            if (SurvivalStarted != null)
            {
                SurvivalStarted(Episode);
            }

            InvokeStarted();
        }

        private void InvokeStarted()
        {
            // Cleared before the call, so each start runs its callback once, and a callback that
            // starts another play keeps that play's new callback.
            var onStarted = _onStarted;
            _onStarted = null;

            if (onStarted != null)
            {
                onStarted();
            }
        }

        #endregion

        #region Finish

        /// <summary>
        /// Reports the level's end to the server, then raises LevelCompleted and ends the game.
        /// Only a win with no civilian smashed counts as a success.
        /// </summary>
        public void FinishLevel(LevelResults levelResult)
        {
            // Returns here if a finish was already sent, or if the pause-menu exit through
            // LevelFailed has run.
            if (_isFinishing)
            {
                return;
            }

            _isFinishing = true;
            // Example: Succeeded with a smashed civilian becomes Failed, and Failed stays Failed
            // whatever happened.
            _levelResult = levelResult == LevelResults.Succeeded && !_pouSmash.GamePanelView.IsCivilianClicked
                ? LevelResults.Succeeded
                : LevelResults.Failed;

            if (IsBonusLevel())
            {
                LogicRequestHelper.FinisBonusLevel(GetSpellList(), OnFinishLevelRequestFinished);
                return;
            }

            // The story finish sends the result, the ids, the extra chi from
            // GetExtraChiEnergyReward, the spells, the base health as an int, and the shield's
            // health or -1 when there is no shield.
            LogicRequestHelper.FinishLevel(_levelResult, CurrentLevel.id, (int)Episode,
                _pouSmash.ChiEnergyController.GetExtraChiEnergyReward(),
                GetSpellList(),
                (int)_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth,
                GetRemainingShieldHealth(),
                OnFinishLevelRequestFinished);
        }

        private void OnFinishLevelRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (!IsRequestSuccessful("FinishLevel", response))
            {
                _isFinishing = false;
                return;
            }

            int starCount = 0;
            int reward = 0;

            if (!IsBonusLevel())
            {
                // Only story answers are parsed, with LitJson, and stored on the shared PouSmash
                // instance; a bonus answer leaves the previous value there, and its stars and
                // reward stay 0.
                _pouSmash.FinishLevelData = JsonMapper.ToObject<FinishLevelDataDTO>(new JsonReader(response.DataAsText));

                var levelRewards = _pouSmash.FinishLevelData.levelRewards;
                if (levelRewards != null)
                {
                    starCount = levelRewards.levelStarCount;
                    // Each nested part may be missing, and any missing step leaves the reward at
                    // 0.
                    if (levelRewards.userRewards != null && levelRewards.userRewards.chiEnergyReward != null)
                    {
                        reward = levelRewards.userRewards.chiEnergyReward.starChiEnergyReward;
                    }
                }

                if (_levelResult == LevelResults.Succeeded)
                {
                    RecordProgress(starCount);
                }
            }

            // Raised for bonus and story levels alike, with the base health at this moment and the
            // time since the start.
            RaiseLevelCompleted(_levelResult, starCount, reward,
                (int)_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth, LevelPlayedTime,
                _pouSmash.GamePanelView.IsCivilianClicked);

            _pouSmash.GamePanelView.FinishGame();
        }

        // What the server recorded for a won level, so the map and the next plays see it.
        private void RecordProgress(int starCount)
        {
            var progress = _pouSmash.UserData.UserProgress;

            progress.LastPlayedLevelId = CurrentLevel.id;
            progress.LastPlayedEpisodeId = (int)Episode;
            // Keeps the highest level reached: winning level 5 after reaching 9 leaves 9.
            progress.MaxAchievedLevelId = Mathf.Max(progress.MaxAchievedLevelId, CurrentLevel.id);

            // A level's star count only rises: a stored 2 with a new 3 becomes 3, and with a new 1
            // it stays 2; a first win adds the entry.
            if (!progress.LevelStarCounts.ContainsKey(CurrentLevel.id))
            {
                progress.LevelStarCounts.Add(CurrentLevel.id, new StarCounts(CurrentLevel.id, starCount));
            }
            else if (progress.LevelStarCounts[CurrentLevel.id].LevelStarCount < starCount)
            {
                progress.LevelStarCounts[CurrentLevel.id].LevelStarCount = starCount;
            }
        }

        /// <summary>
        /// A level left from the pause menu, already reported to the server by the caller.
        /// </summary>
        public void LevelFailed(float playedTime, int remainingHealth, bool isCivilianSmashed)
        {
            // Marks finishing so a later FinishLevel for the same play is ignored; it reports 0
            // stars and 0 reward and sends no request.
            _isFinishing = true;
            RaiseLevelCompleted(LevelResults.Failed, 0, 0, remainingHealth, playedTime, isCivilianSmashed);
        }

        private void RaiseLevelCompleted(LevelResults levelResult, int starCount, int reward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            if (LevelCompleted != null)
            {
                // Reads Episode and CurrentLevel when the event is raised, so they must still
                // describe the finished level.
                LevelCompleted(levelResult, Episode, CurrentLevel.id, starCount, reward, remainingHealth, duration, isCivilianSmashed);
            }
        }

        public void FinishSurvival()
        {
            if (_isFinishing)
            {
                return;
            }

            _isFinishing = true;

            var survivalManager = _pouSmash.GamePanelView.SurvivalManager;
            var survivalProgress = _pouSmash.UserData.UserProgress.SurvivalProgress;
            // The stored high score for this episode, or 0 when there is no progress map or no
            // entry for the episode.
            int highScore = survivalProgress != null && survivalProgress.ContainsKey((int)Episode) ? survivalProgress[(int)Episode].HighScore : 0;
            // The comparison is strict: a score equal to the old high score, such as 120 against
            // 120, is not a new high score.
            survivalManager.IsHighScore = survivalManager.Score > highScore;
            // The score sent is the one the local record and the end event get, even if an enemy still dies before the answer comes.
            _finishedSurvivalScore = survivalManager.Score;

            // Also sends the wave reached, the chi gained from bonuses, the spells and the
            // shield's health, or -1 without a shield.
            LogicRequestHelper.FinishSurvival(_finishedSurvivalScore, survivalManager.WaveNo,
                _pouSmash.ChiEnergyController.GainedChiEnergyFromBonus,
                GetSpellList(),
                GetRemainingShieldHealth(),
                OnFinishSurvivalRequestFinished);
        }

        private void OnFinishSurvivalRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (!IsRequestSuccessful("FinishSurvival", response))
            {
                _isFinishing = false;
                return;
            }

            // Stored with LitJson before the local high score check and the event.
            _pouSmash.FinishSurvivalData = JsonMapper.ToObject<FinishSurvivalDataDTO>(new JsonReader(response.DataAsText));

            // Checked with the score that was sent, not the live one.
            _pouSmash.UserData.UserProgress.CheckSurvivalHighScore((int)Episode, _finishedSurvivalScore);

            SurvivalEnded(_finishedSurvivalScore);
            _pouSmash.GamePanelView.FinishGame();
        }

        /// <summary>
        /// Public, so a caller can end survival without the request; it marks finishing and raises
        /// SurvivalCompleted with the current played time and wave.
        /// </summary>
        public void SurvivalEnded(int score)
        {
            _isFinishing = true;

            if (SurvivalCompleted != null)
            {
                SurvivalCompleted(Episode, score, LevelPlayedTime, _pouSmash.GamePanelView.SurvivalManager.WaveNo);
            }
        }

        #endregion

        private string GetSpellList()
        {
            return JsonConvert.SerializeObject(_pouSmash.CommonUiController.GetAssignedSlotSpells());
        }

        private int GetRemainingShieldHealth()
        {
            var currentShield = _pouSmash.GamePanelView.ShieldView.CurrentShield;
            // -1 stands for no shield, which keeps a shield worn down to 0 distinct from having
            // none.
            return currentShield == null ? -1 : currentShield.RemainingHealth;
        }

        private static bool IsRequestSuccessful(string requestName, HTTPResponse response)
        {
            // Only status 200 counts; any other code, or a null response, is logged with its text
            // and treated as a failure.
            if (response != null && response.StatusCode == 200)
            {
                return true;
            }

            Debug.LogError(requestName + " request failed: " + (response == null ? "no response" : response.StatusCode + " " + response.DataAsText));
            return false;
        }
    }
}
