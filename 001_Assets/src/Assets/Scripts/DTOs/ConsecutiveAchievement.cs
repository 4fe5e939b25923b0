/*
 * Achievement whose target is Amount from its DTO, along with a consecutive type and combo subtype
 * copied at construction. With Amount 5 it unlocks once CurrentProgress reaches 5.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class ConsecutiveAchievement : BaseAchievement
    {
        public ConsecutiveTypes ConsecutiveType { get; set; }
        public ComboSubTypes ComboSubType { get; set; }
        public int Amount { get; set; }

        public ConsecutiveAchievement(ConsecutiveAchievementDTO consecutiveAchievementDto) : base(consecutiveAchievementDto)
        {
            ConsecutiveType = consecutiveAchievementDto.consecutiveType;
            ComboSubType = consecutiveAchievementDto.comboSubType;
            Amount = consecutiveAchievementDto.amount;
        }

        /// <summary>
        /// Replaces the base target of 1, so an amount of 0 makes the achievement unlocked from the
        /// start.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return Amount;
        }
    }

    public class ConsecutiveAchievementDTO : BaseAchievementDTO
    {
        public ConsecutiveTypes consecutiveType { get; set; }
        public ComboSubTypes comboSubType { get; set; }
        public int amount { get; set; }
    }
}
