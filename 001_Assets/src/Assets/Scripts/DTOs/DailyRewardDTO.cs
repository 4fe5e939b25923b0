/*
 * One day's daily reward and its chi energy; GetDailyReward returns this same instance.
 */
namespace Assets.Scripts.DTOs
{
    public class DailyRewardDTO
    {
        public int day { get; set; }
        public int chiEnergyReward { get; set; }

        public DailyRewardDTO GetDailyReward()
        {
            return this;
        }
    }
}
