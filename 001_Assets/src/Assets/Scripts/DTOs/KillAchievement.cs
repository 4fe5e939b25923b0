/*
 * Kill achievement whose unlock target is its Amount, copied with the kill type from the DTO. The
 * enemy, weapon and civilian variants derive from it and reuse this target.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class KillAchievement : BaseAchievement
    {
        public KillTypes KillType { get; set; }
        public int Amount { get; set; }

        public KillAchievement(KillAchievementDTO killAchievementDto) : base(killAchievementDto)
        {
            KillType = killAchievementDto.killType;
            Amount = killAchievementDto.amount;
        }

        /// <summary>
        /// With Amount 50, IsUnlocked turns true once CurrentProgress is 50 or more.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return Amount;
        }
    }

    public class KillAchievementDTO : BaseAchievementDTO
    {
        public int amount { get; set; }

        public KillTypes killType { get; set; }
    }
}
