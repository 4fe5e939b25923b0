/*
 * Holds one integer cost. GetContinueCostDTto returns this same instance.
 */
namespace Assets.Scripts.DTOs.ConfigData
{
    public class ContinueCostDTO
    {
        public int cost { get; set; }

        public ContinueCostDTO GetContinueCostDTto()
        {
            return this;
        }
    }
}
