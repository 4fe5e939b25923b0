/*
 * AchievementsProgressDTO is the received form; AchievementsProgress copies its id and progress
 * into plain fields at construction, so later changes to either object don't reach the other.
 */
namespace Assets.Scripts.DTOs.UserDatas.AchievementProgress
{
    public class AchievementsProgressDTO
    {
        public string achievementId { get; set; }
        public int achievementProgress { get; set; }
    }

    public class AchievementsProgress
    {
        public string AchievementId;
        public int AchievementProgress;

        public AchievementsProgress(AchievementsProgressDTO achievementsProgressDto)
        {
            AchievementId = achievementsProgressDto.achievementId;
            AchievementProgress = achievementsProgressDto.achievementProgress;
        }
    }
}
