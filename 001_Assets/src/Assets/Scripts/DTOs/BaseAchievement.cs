/*
 * Defines the common achievement model and its data twin. BaseAchievementDTO carries lower-case
 * fields, and the BaseAchievement constructor copies them into the runtime object, seeding
 * CurrentProgress from StableProgress and wrapping the reward DTO in a BaseReward. Unlock state is
 * derived, not stored: IsUnlocked compares CurrentProgress against GetRequiredProgressValue.
 * Subclasses override that method to return their own target, while the base returns 1. Derived
 * achievement types chain their constructors to this one, so each subtype gets the shared fields
 * copied the same way.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class BaseAchievement : IBaseAchievement, IGPGCAchievement
    {
        public AchievementTypes AchievementType { get; set; }
        public string AchievementId { get; set; }
        public string RequiredAchievementId { get; set; }
        public string AchievementName { get; set; }
        public string AchievementDesc { get; set; }
        public int AchievementIconIndex { get; set; }
        public EpisodeTypes BelongEpisode { get; set; }
        public int StableProgress { get; set; }
        public int CurrentProgress { get; set; }
        /// <summary>
        /// Not filled by the DTO constructor, so it starts false.
        /// </summary>
        public bool IsClaimed { get; set; }
        public int AchievementPoint { get; set; }
        public int Order { get; set; }
        public BaseReward Reward { get; set; }
        public string GameCenterId { get; set; }
        public string GooglePlayGameServiceId { get; set; }

        /// <summary>
        /// Leaves every property at its default, so Reward is null and CurrentProgress is 0.
        /// </summary>
        public BaseAchievement()
        {
        }

        public BaseAchievement(BaseAchievementDTO baseAchievementDto)
        {
            AchievementType = baseAchievementDto.achievementType;
            AchievementId = baseAchievementDto.achievementId;
            RequiredAchievementId = baseAchievementDto.requiredAchievementId;
            AchievementName = baseAchievementDto.achievementName;
            AchievementDesc = baseAchievementDto.achievementDesc;
            AchievementIconIndex = baseAchievementDto.achievementIconIndex;
            BelongEpisode = baseAchievementDto.belongEpisode;
            StableProgress = baseAchievementDto.stableProgress;
            // Current progress starts equal to the stored progress, so an achievement whose
            // stableProgress already meets its target reports unlocked immediately.
            CurrentProgress = StableProgress;
            AchievementPoint = baseAchievementDto.achievementPoint;
            Order = baseAchievementDto.order;
            Reward = new BaseReward(baseAchievementDto.reward);
            GameCenterId = baseAchievementDto.gameCenterId;
            GooglePlayGameServiceId = baseAchievementDto.googlePlayGameServiceId;
        }

        /// <summary>
        /// The base target of 1 makes the achievement a one-step goal: it unlocks once
        /// CurrentProgress reaches 1.
        /// </summary>
        public virtual int GetRequiredProgressValue()
        {
            return 1;
        }

        public bool IsUnlocked()
        {
            // Uses >=, so progress past the target still counts; a target of 10 with progress 12
            // is unlocked.
            return CurrentProgress >= GetRequiredProgressValue();
        }
    }

    public class BaseAchievementDTO
    {
        public AchievementTypes achievementType { get; set; }
        public string achievementId { get; set; }
        public string requiredAchievementId { get; set; }
        public string achievementName { get; set; }
        public string achievementDesc { get; set; }
        public int achievementIconIndex { get; set; }
        public EpisodeTypes belongEpisode { get; set; }
        public int stableProgress { get; set; }
        public int achievementPoint { get; set; }
        public int order { get; set; }
        public BaseRewardDTO reward { get; set; }
        public string gameCenterId { get; set; }
        public string googlePlayGameServiceId { get; set; }

        /// <summary>
        /// Returns this same instance rather than a copy.
        /// </summary>
        public BaseAchievementDTO GetAchievement()
        {
            return this;
        }
    }
}
