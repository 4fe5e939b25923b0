namespace Assets.Scripts.DTOs.FinishLevelData
{
    // A spell used in a finished level, sent in the finish request's spellList
    public class FinishLevelSpellDTO
    {
        public int spellId { get; set; }
        public int amount { get; set; }

        public FinishLevelSpellDTO(int id, int amount)
        {
            spellId = id;
            this.amount = amount;
        }
    }
}
