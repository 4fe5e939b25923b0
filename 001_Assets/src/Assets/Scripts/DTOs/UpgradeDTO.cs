namespace Assets.Scripts.DTOs
{
    // The answer to a spell or skill upgrade: userCurrency and the new level
    public class UpgradeDTO : SkillUpgradeResponseDTO
    {
    }
}
