/*
 * Response to a home base upgrade: the currency left and the new level.
 */
namespace Assets.Scripts.DTOs.HomeBaseData
{
    public class HomeBaseUpgradeDTO
    {
        public UserCurrency userCurrency { get; set; }
        public int level { get; set; }
    }
}
