/*
 * Pairs a level id with a product type; the empty constructor serves deserializers, and the
 * two-argument one builds the object in code.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    // The level at which a single purchase offer is shown
    public class SinglePurchaseAppearPlaceDTO
    {
        public int levelId { get; set; }
        public ProductTypes productType { get; set; }

        public SinglePurchaseAppearPlaceDTO()
        {
        }

        public SinglePurchaseAppearPlaceDTO(int levelId, ProductTypes productType)
        {
            this.levelId = levelId;
            this.productType = productType;
        }

        /// <summary>
        /// Returns this same instance, not a copy, so changes made through the result affect the
        /// original.
        /// </summary>
        public SinglePurchaseAppearPlaceDTO GetSinglePurchaseAppearPlaceDto()
        {
            return this;
        }
    }
}
