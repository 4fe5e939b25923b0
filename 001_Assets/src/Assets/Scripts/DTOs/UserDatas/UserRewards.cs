/*
 * Plain containers for reward data: chi energy split into a star part and an extra part, a spell
 * grant by id and amount, and the per-skill record UserData indexes by skillId.
 */
using System;


namespace Assets.Scripts.DTOs.UserDatas
{
    public class UserRewards
    {
        public UserRewards()
        {

        }
        public ChiEnergyReward chiEnergyReward { get; set; }
        public ExtraUserReward extraUserReward { get; set; }
    }

    public class ChiEnergyReward
    {
        public ChiEnergyReward()
        {

        }

        public int starChiEnergyReward { get; set; }
        public int extraChiEnergyReward { get; set; }
    }

    public class ExtraUserReward
    {
        public ExtraUserReward()
        {

        }
        public int spellId { get; set; }
        public int amount { get; set; }
    }

    /// <summary>
    /// UserDataDTO sets skillId from JSON position, as index plus one.
    /// </summary>
    public class UserSkill
    {
        public UserSkill()
        {

        }

        public int skillId { get; set; }
        public int level { get; set; }
        public DateTime lastUsedTime { get; set; }
        public int usageAmount { get; set; }
    }
}
