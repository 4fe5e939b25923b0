/*
 * Holds one skill's id, name, description and episode to use, plus its stats keyed by the level
 * that each stat carries.
 */
using System.Collections.Generic;
using Assets.Scripts.DTOs;

namespace Assets.Scripts
{
    public class Skill
    {
        public byte SkillId;
        public string SkillName;
        public string SkillDesc;
        public int EpisodeToUse;
        public Dictionary<byte, SkillStatDTO> SkillStats = new Dictionary<byte, SkillStatDTO>(); // by skill level

        public Skill(byte skillId, string skillName, string skillDesc, int episodeToUse, SkillStatDTO[] stats)
        {
            SkillId = skillId;
            SkillName = skillName;
            SkillDesc = skillDesc;
            EpisodeToUse = episodeToUse;
            foreach (var stat in stats)
            {
                // A later stat with the same level replaces an earlier one, and a null stats array
                // throws here.
                SkillStats[stat.level] = stat;
            }
        }
    }
}
