namespace PouSmashLibrary.Data.Spell
{
    public class Spell
    {
        public string SpellName; //Sting - Name of the Skill (name of the skill-text)	

        public float SpellCoolDown; //Skill use time duration.

        public string SpellDesc; //Sting - Skill Text Area

        public int SpellId;
    }
}
