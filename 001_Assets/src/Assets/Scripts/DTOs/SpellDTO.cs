/*
 * A spell's id, texts, consecutive-use and minimum-episode values and per-level SpellStat entries;
 * GetSpell returns this same instance.
 */
using PouSmashLibrary.Data.Spell;

namespace Assets.Scripts.DTOs
{
    public class SpellDTO
    {
        public byte spellId { get; set; }
        public string spellName { get; set; }
        public string spellDec { get; set; }
        public int consecutiveUse { get; set; }
        public int minEpisodeRequirement { get; set; }
        public SpellStat[] stats { get; set; }

        public SpellDTO GetSpell()
        {
            return this;
        }
    }
}
