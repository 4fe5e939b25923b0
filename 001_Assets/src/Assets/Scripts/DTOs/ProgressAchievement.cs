/*
 * Achievement tied to a level outcome. It copies a level id, result, result subtype, success
 * subtype, finish type and a survival flag from its DTO. Its target stays at the base value of 1,
 * so it unlocks as soon as CurrentProgress reaches 1.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class ProgressAchievement : BaseAchievement
    {
        public int LevelId { get; set; }
        public LevelResults LevelResult { get; set; }
        public LevelResultSubTypes LevelResultSubType { get; set; }
        public LevelSuccessSubTypes LevelSuccessSubType { get; set; }
        public LevelFinishTypes LevelFinishType { get; set; }
        public bool IsSurvivalOpened { get; set; }

        public ProgressAchievement(ProgressAchievementDTO progressAchievementDto) : base(progressAchievementDto)
        {
            LevelId = progressAchievementDto.levelId;
            LevelResult = progressAchievementDto.levelResult;
            LevelResultSubType = progressAchievementDto.levelResultSubType;
            LevelSuccessSubType = progressAchievementDto.levelSuccessSubType;
            LevelFinishType = progressAchievementDto.levelFinishType;
            IsSurvivalOpened = progressAchievementDto.isSurvivalOpened;
        }

        /// <summary>
        /// Delegates to the base and keeps the one-step target; none of the level fields affects
        /// how much progress is needed.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return base.GetRequiredProgressValue();
        }
    }

    public class ProgressAchievementDTO : BaseAchievementDTO
    {
        public int levelId { get; set; }
        public LevelResults levelResult { get; set; }
        public LevelResultSubTypes levelResultSubType { get; set; }
        public LevelSuccessSubTypes levelSuccessSubType { get; set; }
        public LevelFinishTypes levelFinishType { get; set; }
        public bool isSurvivalOpened { get; set; }
    }
}
