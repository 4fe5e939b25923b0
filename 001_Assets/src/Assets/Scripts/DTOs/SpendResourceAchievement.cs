/*
 * Achievement for spending a resource, with resource, spell and skill types copied from its DTO.
 * ResourceAmount is the unlock target: with ResourceAmount 1000, IsUnlocked becomes true once
 * CurrentProgress reaches 1000.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class SpendResourceAchievement : BaseAchievement
    {
        public ResourceTypes ResourceType { get; set; }
        public PlayerSpellTypes SpellType { get; set; }
        public PlayerSkillTypes SkillType { get; set; }
        public int ResourceAmount { get; set; }

        public SpendResourceAchievement(SpendResourceAchievementDTO spendResourceAchievementDto) : base(spendResourceAchievementDto)
        {
            ResourceType = spendResourceAchievementDto.resourceType;
            SpellType = spendResourceAchievementDto.spellType;
            SkillType = spendResourceAchievementDto.skillType;
            ResourceAmount = spendResourceAchievementDto.resourceAmount;
        }

        /// <summary>
        /// The target comes from ResourceAmount rather than a field named Amount, unlike the kill,
        /// unlock and upgrade variants.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return ResourceAmount;
        }
    }

    public class SpendResourceAchievementDTO : BaseAchievementDTO
    {
        public ResourceTypes resourceType { get; set; }
        public PlayerSpellTypes spellType { get; set; }
        public PlayerSkillTypes skillType { get; set; }
        public int resourceAmount { get; set; }
    }
}
