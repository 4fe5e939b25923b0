/*
 * Holds the finish-level response that is read into FinishLevelData; IsExtraRewardExist follows
 * levelRewards, then userRewards, then extraUserReward, treats any missing step as no reward, and
 * needs a positive spell id and amount.
 */
using Assets.Scripts.DTOs.UserDatas;

namespace Assets.Scripts.DTOs
{
    public class FinishLevelDataDTO
    {
        public LevelRewardsDTO levelRewards { get; set; }

        public bool IsExtraRewardExist
        {
            get
            {
                var extraReward = levelRewards == null || levelRewards.userRewards == null ? null : levelRewards.userRewards.extraUserReward;
                return extraReward != null && extraReward.spellId > 0 && extraReward.amount > 0;
            }
        }
    }

    public class LevelRewardsDTO
    {
        public int levelStarCount { get; set; }
        public UserRewards userRewards { get; set; }
    }
}
