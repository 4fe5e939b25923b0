/*
 * Extends Spell with a level, minimum usable episode, cost and duration as public fields.
 */
namespace PouSmashLibrary.Data.Spell
{
    public class PlayerSpell : Spell
    {
        public int SpellLevel; //spell level
        
        public int MinUsableEpisode;
        
        public int SpellCost; //spell cost

        public float SpellDuration; 
    }
}
