/*
 * Shape of the finish-survival response, which keeps only the run's user rewards.
 */
using Assets.Scripts.DTOs.UserDatas;

namespace Assets.Scripts.DTOs.FinishSurvivalData
{
    public class FinishSurvivalDataDTO
    {
        public SurvivalRewardsDTO survivalRewards { get; set; }
    }

    public class SurvivalRewardsDTO
    {
        public UserRewards userRewards { get; set; }
    }
}
