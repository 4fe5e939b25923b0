/*
 * Holds four integer ad settings. GetAdRequirementsDto returns this same instance, not a copy, so
 * changes through either reference are shared.
 */
namespace Assets.Scripts.DTOs.AdData
{
    public class AdRequirementsDTO
    {
        public int minLevelRequirement { get; set; }
        public int levelFrequency { get; set; }
        public int checkOfferFrequency { get; set; }
        public int rewardedVideoWatchFrequency { get; set; }

        public AdRequirementsDTO GetAdRequirementsDto()
        {
            return this;
        }
    }
}
