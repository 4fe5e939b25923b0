/*
 * A reward as a type and an amount: BaseRewardDTO carries the lowercase server fields, and
 * BaseReward copies them into the game's own property names.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class BaseReward
    {
        public RewardTypes RewardType { get; set; }
        public int Amount { get; set; }

        public BaseReward(BaseRewardDTO baseRewardDto)
        {
            RewardType = baseRewardDto.rewardType;
            Amount = baseRewardDto.amount;
        }
    }

    public class BaseRewardDTO
    {
        public RewardTypes rewardType { get; set; }
        public int amount { get; set; }
    }
}
