/*
 * Maps a product id to its kind by the block of ten it falls in.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Common
{
    public static class ProductTypesExtensions
    {
        // The product ids are numbered in blocks of ten (1-10, 21-25, 31, ...), one block per kind of product.
        public static ProductMainType GetProductMainType(this ProductTypes productType)
        {
            // Subtracting one first puts 10 in the same block as 1: ids 1-10 give 0, ChiPackage,
            // and 25 gives 24/10 = 2, SpellPurchase. Ids 11-20 and 71 upward fall to None; 0 gives
            // -1/10 = 0 because integer division truncates toward zero.
            switch (((int)productType - 1) / 10)
            {
                case 0:
                    return ProductMainType.ChiPackage;
                case 2:
                    return ProductMainType.SpellPurchase;
                case 3:
                    return ProductMainType.SpellUpgrade;
                case 4:
                    return ProductMainType.SpecialOffers;
                case 5:
                    return ProductMainType.StarterPack;
                case 6:
                    return ProductMainType.RemoveAds;
                default:
                    return ProductMainType.None;
            }
        }
    }
}
