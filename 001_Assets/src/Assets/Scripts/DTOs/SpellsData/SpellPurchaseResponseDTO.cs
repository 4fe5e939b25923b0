/*
 * Response to buying a spell: the updated currency and the user's spell.
 */
namespace Assets.Scripts.DTOs.SpellsData
{
    public class SpellPurchaseResponseDTO
    {
        public UserCurrency userCurrency { get; set; }
        public UserSpell userSpell { get; set; }
    }
}
