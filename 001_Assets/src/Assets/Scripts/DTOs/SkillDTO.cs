/*
 * A skill's id, texts, episodeToUse value and one SkillStatDTO per level; GetSkill returns this
 * same instance, not a copy.
 */
namespace Assets.Scripts.DTOs
{
    public class SkillDTO
    {
        public byte skillId { get; set; }
        public string skillName { get; set; }
        public string skillDesc { get; set; }
        public int episodeToUse { get; set; }
        public SkillStatDTO[] stats { get; set; }

        public SkillDTO GetSkill()
        {
            return this;
        }
    }

    // A skill's values at one level
    public class SkillStatDTO
    {
        public byte level { get; set; }
        public int cost { get; set; }
        public int cooldown { get; set; }
    }
}
