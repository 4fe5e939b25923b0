/*
 * Achievement for an episode type, with Amount as its unlock target; both are copied from its DTO.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class UnlockAchievement : BaseAchievement
    {
        public EpisodeTypes EpisodeType { get; set; }
        public int Amount { get; set; }

        public UnlockAchievement(UnlockAchievementDTO unlockAchievementDto) : base(unlockAchievementDto)
        {
            EpisodeType = unlockAchievementDto.episodeType;
            Amount = unlockAchievementDto.amount;
        }

        /// <summary>
        /// With Amount 3, IsUnlocked needs CurrentProgress of at least 3.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return Amount;
        }
    }

    public class UnlockAchievementDTO : BaseAchievementDTO
    {
        public EpisodeTypes episodeType { get; set; }
        public int amount { get; set; }
    }
}
