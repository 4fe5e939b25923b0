/*
 * Carries the progress part of the user record as plain settable properties; UserProgress turns
 * the three arrays into dictionaries keyed by achievement id, level id and episode id.
 */
using System;
using Assets.Scripts.DTOs.UserDatas.AchievementProgress;

namespace Assets.Scripts.DTOs.UserDatas
{
    public class UserProgressDTO
    {
        public UserProgressDTO()
        {

        }
        public int lastPlayedLevelId { get; set; }
        public int lastPlayedEpisodeId { get; set; }
        public int maxAchievedLevelId { get; set; }
        public int maxAchievedTutorialStep { get; set; }
        public AchievementsProgressDTO[] achievementsProgress { get; set; }
        public StarCountsDTO[] levelStarCounts { get; set; }
        public SurvivalProgressDTO[] survivalProgress { get; set; }



    }

    /// <summary>
    /// One level's star total; two entries with the same levelId make UserProgress's builder throw.
    /// </summary>
    public class StarCountsDTO
    {
        public StarCountsDTO()
        {

        }
        public int levelId { get; set; }
        public int levelStarCount { get; set; }
    }

    /// <summary>
    /// Survival record per episode; when several share an episodeId, only the first is kept.
    /// </summary>
    public class SurvivalProgressDTO
    {
        public SurvivalProgressDTO()
        {

        }

        public int episodeId { get; set; }
        public int maxReachedWave { get; set; }
        public int highScore { get; set; }
        public DateTime lastPlayedTime { get; set; }
    }
}
