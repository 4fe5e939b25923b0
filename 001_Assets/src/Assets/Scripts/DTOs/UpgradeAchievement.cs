/*
 * Achievement for upgrading an object type, with spell and skill types and an Amount copied from
 * its DTO. Amount is the unlock target checked by IsUnlocked.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class UpgradeAchievement : BaseAchievement
    {
        public UpgradeObjectTypes UpgradeObjectType { get; set; }
        public PlayerSpellTypes SpellType { get; set; }
        public PlayerSkillTypes SkillType { get; set; }
        public int Amount { get; set; }

        public UpgradeAchievement(UpgradeAchievementDTO upgradeAchievementDto) : base(upgradeAchievementDto)
        {
            UpgradeObjectType = upgradeAchievementDto.upgradeObjectType;
            SpellType = upgradeAchievementDto.spellType;
            SkillType = upgradeAchievementDto.skillType;
            Amount = upgradeAchievementDto.amount;
        }

        /// <summary>
        /// For Amount 4, progress 3 is still locked and progress 4 unlocks; the spell and skill
        /// types do not change the target.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return Amount;
        }
    }

    public class UpgradeAchievementDTO : BaseAchievementDTO
    {
        public UpgradeObjectTypes upgradeObjectType { get; set; }
        public PlayerSpellTypes spellType { get; set; }
        public PlayerSkillTypes skillType { get; set; }
        public int amount { get; set; }
    }
}
