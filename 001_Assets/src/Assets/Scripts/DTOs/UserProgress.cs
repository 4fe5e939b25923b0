/*
 * Holds the user's level, achievement and survival progress built from a UserProgressDTO, plus
 * flags kept only in ObscuredPrefs: game ended, completed levels in a row, newly opened chakras
 * and newly opened spells. Flag keys are a fixed prefix plus the enum name, so each enum value
 * gets its own stored entry. Level ids fall in blocks of 40 per episode, which both the star total
 * and the chakra check rely on. DeleteProgress wipes every stored preference, not only these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.DTOs.UserDatas.AchievementProgress;
using CodeStage.AntiCheat.ObscuredTypes;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.DTOs
{
    public class UserProgress
    {

        /// <summary>
        /// CheckNewChakraOpened runs last because it reads MaxAchievedLevelId, which must be copied
        /// first; a null array in the DTO throws in the matching builder.
        /// </summary>
        public UserProgress(UserProgressDTO userProgressDto)
        {
            this.LastPlayedLevelId = userProgressDto.lastPlayedLevelId;
            this.LastPlayedEpisodeId = userProgressDto.lastPlayedEpisodeId;
            this.MaxAchievedLevelId = userProgressDto.maxAchievedLevelId;
            this.MaxAchievedTutorialStep = userProgressDto.maxAchievedTutorialStep;
            this.AchievementsProgress = this.DeserializeAchievementsProgressDict(userProgressDto.achievementsProgress);
            this.LevelStarCounts = this.DeserializeLevelStarCountsDict(userProgressDto.levelStarCounts);
            SurvivalProgress = DeserializeSurvivalProgressDict(userProgressDto.survivalProgress);
            this.CheckNewChakraOpened();
        }

        public int LastPlayedLevelId;
        public int LastPlayedEpisodeId;
        public int MaxAchievedLevelId;
        public Dictionary<int, StarCounts> LevelStarCounts;
        public Dictionary<int, SurvivalProgress> SurvivalProgress;

        public int MaxAchievedTutorialStep { get; set; }
        public Dictionary<string, AchievementsProgress> AchievementsProgress { get; set; }

        /// <summary>
        /// Use HasGameNewlyEndedKeyExist to tell a stored false from a key that was never set.
        /// </summary>
        public bool GetGameNewlyEnded()
        {
            return ObscuredPrefs.GetBool("GameEnded");
        }

        public void SetGameNewlyEnded(bool value)
        {
            ObscuredPrefs.SetBool("GameEnded", value);
        }

        public bool HasGameNewlyEndedKeyExist()
        {
            if (ObscuredPrefs.HasKey("GameEnded")) return true;
            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing is stored, so callers must check for
        /// null.
        /// </summary>
        public List<byte> GetCompletedLevelsInRow()
        {
            if (ObscuredPrefs.HasKey("CompletedLevelsInRow"))
            {
                return ObscuredPrefs.GetByteArray("CompletedLevelsInRow").ToList();
            }

            return null;
        }

        /// <summary>
        /// Keeps the stored list free of repeats and in completion order: completing 3, then 7,
        /// then 3 stores [3, 7]. Ids are bytes, so only levels 0 to 255 fit.
        /// </summary>
        public void SetCompletedLevelsInRow(byte newlyCompletedLevelId)
        {
            var completedLevelsList = this.GetCompletedLevelsInRow();
            if (completedLevelsList != null && completedLevelsList.Contains(newlyCompletedLevelId)) return;

            if (completedLevelsList == null)
            {
                completedLevelsList = new List<byte>();
            }

            completedLevelsList.Add(newlyCompletedLevelId);
            ObscuredPrefs.SetByteArray("CompletedLevelsInRow", completedLevelsList.ToArray());
        }

        /// <summary>
        /// Deleting the key makes GetCompletedLevelsInRow return null again.
        /// </summary>
        public void ResetCompletedLevelsInRow()
        {
            ObscuredPrefs.DeleteKey("CompletedLevelsInRow");
        }

        /// <summary>
        /// Sums stars over the 40 level ids of one episode, with unrecorded levels counting as 0.
        /// For an episode value of 2, maxLevelId is 41 and ids 41 to 80 are summed; Survival always
        /// gives 0.
        /// </summary>
        public int GetStarCountInEpisode(EpisodeTypes episodeType)
        {
            if (episodeType == EpisodeTypes.Survival)
            {
                return 0;
            }

            int starCount = 0;
            int maxLevelId = ((int)episodeType - 1) * 40 + 1;
            for (int i = maxLevelId; i < maxLevelId + 40; i++)
            {
                if (LevelStarCounts.ContainsKey(i))
                {
                    starCount += LevelStarCounts[i].LevelStarCount;
                }
            }

            return starCount;
        }

        /// <summary>
        /// Marks episode i as newly opened when MaxAchievedLevelId is the last level of the block
        /// before it: 0 opens 1, 40 opens 2 and 80 opens 3. The key check makes this a one-time
        /// set, so a flag later set to false stays false.
        /// </summary>
        public void CheckNewChakraOpened()
        {
            for (int i = 1; i <= 3; i++)
            {
                if (this.MaxAchievedLevelId == (i - 1) * 40 && !this.HasChakraNewlyOpenedKeyExist((EpisodeTypes)(byte)i))
                {
                    this.SetNewlyChakraOpened((EpisodeTypes)(byte)i, true);
                }
            }
        }

        /// <summary>
        /// String concatenation uses the enum member's name, so renaming a member changes the key
        /// and loses its stored flag.
        /// </summary>
        public bool HasChakraNewlyOpenedKeyExist(EpisodeTypes episodeType)
        {
            if (ObscuredPrefs.HasKey("NewChakraOpened" + episodeType)) return true;
            return false;
        }

        public bool GetChakraNewlyOpened(EpisodeTypes episodeType)
        {
            return ObscuredPrefs.GetBool("NewChakraOpened" + episodeType);
        }

        public void SetNewlyChakraOpened(EpisodeTypes episodeType, bool isOpened)
        {
            ObscuredPrefs.SetBool("NewChakraOpened" + episodeType, isOpened);
        }

        public bool HasNewSpellOpenedKeyExist(PlayerSpellTypes playerSpellType)
        {
            if (ObscuredPrefs.HasKey("NewSpellOpened" + playerSpellType)) return true;
            return false;
        }

        public bool GetNewSpellOpened(PlayerSpellTypes playerSpellType)
        {
            return ObscuredPrefs.GetBool("NewSpellOpened" + playerSpellType);
        }

        public void SetNewSpellOpened(PlayerSpellTypes playerSpellType, bool isOpened)
        {
            ObscuredPrefs.SetBool("NewSpellOpened" + playerSpellType, isOpened);
        }

        /// <summary>
        /// A first score creates a record with wave 0 and the current local time; later calls raise
        /// HighScore only when strictly higher, leaving wave and time unchanged.
        /// </summary>
        public void CheckSurvivalHighScore(int episodeId, int score)
        {
            if (!this.SurvivalProgress.ContainsKey(episodeId))
            {
                this.SurvivalProgress.Add(episodeId,
                    new SurvivalProgress(episodeId, 0, score, DateTime.Now));
            }
            else if (this.SurvivalProgress[episodeId].HighScore < score)
            {
                this.SurvivalProgress[episodeId].HighScore = score;
            }
        }

        /// <summary>
        /// Clears every PlayerPrefs and ObscuredPrefs entry, including UserData's level-start
        /// counters and username flag.
        /// </summary>
        public void DeleteProgress()
        {
            PlayerPrefs.DeleteAll();
            ObscuredPrefs.DeleteAll();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two entries share a levelId, unlike the
        /// survival builder, which skips repeats.
        /// </summary>
        public Dictionary<int, StarCounts> DeserializeLevelStarCountsDict(StarCountsDTO[] starCountsDto)
        {
            Dictionary<int, StarCounts> starCounts = new Dictionary<int, StarCounts>();
            for (int i = 0; i < starCountsDto.Length; i++)
            {
                starCounts.Add(starCountsDto[i].levelId, new StarCounts(starCountsDto[i]));
            }

            return starCounts;
        }

        /// <summary>
        /// Also throws on a repeated achievementId, with keys compared as exact strings.
        /// </summary>
        public Dictionary<string, AchievementsProgress> DeserializeAchievementsProgressDict(
            AchievementsProgressDTO[] achievementsProgressDto)
        {
            Dictionary<string, AchievementsProgress> achievementsProgress =
                new Dictionary<string, AchievementsProgress>();
            for (int i = 0; i < achievementsProgressDto.Length; i++)
            {
                achievementsProgress.Add(achievementsProgressDto[i].achievementId,
                    new AchievementsProgress(achievementsProgressDto[i]));
            }

            return achievementsProgress;
        }

        /// <summary>
        /// Repeated episodeId entries are skipped, so the first one in the array is kept.
        /// </summary>
        public Dictionary<int, SurvivalProgress> DeserializeSurvivalProgressDict(
            SurvivalProgressDTO[] survivalProgressDto)
        {
            Dictionary<int, SurvivalProgress> survivalProgress = new Dictionary<int, SurvivalProgress>();
            for (int i = 0; i < survivalProgressDto.Length; i++)
            {
                if (survivalProgress.ContainsKey(survivalProgressDto[i].episodeId))
                    continue;

                survivalProgress.Add(survivalProgressDto[i].episodeId,
                    new SurvivalProgress(survivalProgressDto[i]));
            }

            return survivalProgress;
        }
    }

    /// <summary>
    /// Pairs a level id with its star count; GetStarCountInEpisode sums LevelStarCount.
    /// </summary>
    public class StarCounts
    {
        public int LevelId;
        public int LevelStarCount;

        public StarCounts(int levelId, int starCount)
        {
            this.LevelId = levelId;
            this.LevelStarCount = starCount;
        }

        public StarCounts(StarCountsDTO starCountsDto)
        {
            this.LevelId = starCountsDto.levelId;
            this.LevelStarCount = starCountsDto.levelStarCount;
        }
    }

    /// <summary>
    /// Built from the DTO or created fresh by CheckSurvivalHighScore, which later raises HighScore
    /// in place.
    /// </summary>
    public class SurvivalProgress
    {
        public SurvivalProgress(int episodeId, int maxReachedWave, int highScore, DateTime lastPlayedTime)
        {
            this.EpisodeId = episodeId;
            this.MaxReachedWave = maxReachedWave;
            this.HighScore = highScore;
            this.LastPlayedTime = lastPlayedTime;
        }

        public SurvivalProgress(SurvivalProgressDTO survivalProgressDto)
        {
            this.EpisodeId = survivalProgressDto.episodeId;
            this.MaxReachedWave = survivalProgressDto.maxReachedWave;
            this.HighScore = survivalProgressDto.highScore;
            this.LastPlayedTime = survivalProgressDto.lastPlayedTime;
        }

        public int EpisodeId { get; set; }
        public int MaxReachedWave { get; set; }
        public int HighScore { get; set; }
        public DateTime LastPlayedTime { get; set; }
    }
}
