using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class StoreProductDTO
    {
        public ProductTypes productType { get; set; }
        public string productIdGoogle { get; set; }
        public int energyAmount { get; set; }
        public int bonusEnergyPercent { get; set; }
        public int hoursToExpire { get; set; }
        public bool oneTimeOnly { get; set; }
        public SpellOfStoreProductDTO[] spells { get; set; }

        public StoreProductDTO GetStoreProduct()
        {
            return this;
        }

        // The chi the product gives: its energy and the bonus on top
        public int GetChiAmount()
        {
            return energyAmount + energyAmount * bonusEnergyPercent / 100;
        }

        // The store's id of the product (the game runs as the Android build)
        public string GetProductId()
        {
            return productIdGoogle;
        }
    }

    public class SpellOfStoreProductDTO
    {
        public int spellId { get; set; }
        public int amount { get; set; }
    }
}
