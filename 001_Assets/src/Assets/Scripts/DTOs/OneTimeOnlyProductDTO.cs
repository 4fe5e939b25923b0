using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    // A one-time-only product the user may still buy
    public class OneTimeOnlyProductDTO
    {
        public ProductTypes productType { get; set; }
    }
}
