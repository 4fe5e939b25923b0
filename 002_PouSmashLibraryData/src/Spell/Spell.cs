/*
 * Describes a spell with its name, cooldown, description and per-level stats. The full constructor
 * copies its arguments and files each SpellStat under its level byte, so a repeated level keeps
 * the last entry. GetSpellStats reads the stats back by that key.
 */
using System.Collections.Generic;

namespace PouSmashLibrary.Data.Spell
{
    public class Spell
    {
        public string SpellName; //Sting - Name of the Skill (name of the skill-text)	

        public float SpellCoolDown; //Skill use time duration.

        public string SpellDesc; //Sting - Skill Text Area

        public int SpellId;

        public int ConsecutiveUse;

        public int MinEpisodeRequirement;

        public Dictionary<byte, SpellStat> SpellStats = new Dictionary<byte, SpellStat>(); // by spell level

        public Spell()
        {
        }

        public Spell(byte spellId, string spellName, string spellDesc, int consecutiveUse, int minEpisodeRequirement, SpellStat[] stats)
        {
            SpellId = spellId;
            SpellName = spellName;
            SpellDesc = spellDesc;
            ConsecutiveUse = consecutiveUse;
            MinEpisodeRequirement = minEpisodeRequirement;
            foreach (var stat in stats)
            {
                SpellStats[stat.level] = stat;
            }
        }

        public SpellStat GetSpellStats(int level)
        {
            // Throws KeyNotFoundException when no stat has this level; in an unchecked context the
            // cast wraps, so level 257 reads key 1.
            return SpellStats[(byte)level];
        }
    }

    public class SpellStat
    {
        public byte level;
        public int purchaseCost;
        public int upgradeCost;
        public float effectModifier1;
        public float effectModifier2;
    }
}
