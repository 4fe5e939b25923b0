/*
 * Result of claiming a daily reward: the player's currency and the last claim date.
 */
using System;

namespace Assets.Scripts.DTOs.DailyRewardsData
{
    public class DailyRewardClaimDTO
    {
        public UserCurrency userCurrency { get; set; }
        public DateTime lastDailyRewardClaimDate { get; set; }
    }
}
