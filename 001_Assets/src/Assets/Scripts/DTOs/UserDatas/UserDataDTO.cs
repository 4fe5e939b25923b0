/*
 * Plain data shape for the user record, which UserData's constructor consumes. Two helpers fill
 * parts of it from LitJson JsonData: the currency from a chiEnergy field, and spells and skills
 * from JSON arrays whose positions give the ids. GetUserDataDto returns this same instance, not a
 * copy.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.DTOs.ShieldData;
using BestHTTP.Extensions;
using LitJson;

namespace Assets.Scripts.DTOs.UserDatas
{
    public class UserDataDTO
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public string userEmail { get; set; }
        public string platformUserId { get; set; }
        public DateTime lastLoginDate { get; set; }
        public int loginDayCount { get; set; }
        public int consecutiveLoginCount { get; set; }
        public int totalLoginCount { get; set; }
        public int totalPaymentCount { get; set; }
        public int waitingRefReward { get; set; }
        public int claimedRefReward { get; set; }
        public DateTime lastConsecutiveLoginDate { get; set; }
        public DateTime lastDailyRewardClaimDate { get; set; }
        public DateTime lastRewardedVideoWatchTime { get; set; }
        public bool adFreeUser { get; set; }
        public UserCurrency userCurrency { get; set; }
        public UserProgressDTO userProgress { get; set; }
        public List<UserSpell> userSpells { get; set; }
        public List<UserSkill> userSkills { get; set; }
        public UserHomeBase userHomeBase { get; set; }
        public UserShieldsDto[] userShields { get; set; }

        public UserDataDTO GetUserDataDto()
        {
            return this;
        }

        /// <summary>
        /// Assigns a new UserCurrency with only chiEnergy set; the value is read as text and parsed
        /// by Convert.ToInt32, which throws on non-numeric text.
        /// </summary>
        public void DeserializeUserCurrency(JsonData userCurrencyData)
        {
            this.userCurrency = new UserCurrency()
            {
                chiEnergy = Convert.ToInt32(userCurrencyData["chiEnergy"].ToString())
            };
        }

        /// <summary>
        /// Appends to userSkills and userSpells, so both lists must already exist, and a second
        /// call adds duplicates. Ids come from array position rather than the JSON: the first
        /// element gets id 1 and the third id 3, so element order decides which type each entry
        /// maps to once cast in UserData.
        /// </summary>
        public void DeserializeUserSpellsandSkills(JsonData userSkillsData, JsonData userSpellsData)
        {
            for (int i = 0; i < userSkillsData.Count; i++)
            {
                int level = Convert.ToInt32(userSkillsData[i]["level"].ToString());
                DateTime lastUsedTime = userSkillsData[i]["lastUsedTime"].ToString().ToDateTime();
                int usageAmount = Convert.ToInt32(userSkillsData[i]["usageAmount"].ToString());

                UserSkill userSkill = new UserSkill()
                {
                    skillId = i + 1, lastUsedTime = lastUsedTime, level = level, usageAmount = usageAmount
                };

                this.userSkills.Add(userSkill);
            }

            for (int i = 0; i < userSpellsData.Count; i++)
            {
                int amount = Convert.ToInt32(userSpellsData[i]["amount"].ToString());
                // Convert.ToByte throws an OverflowException for a level above 255 or below 0.
                byte level = Convert.ToByte(userSpellsData[i]["level"].ToString());
                DateTime lastUsedTime = userSpellsData[i]["lastUsedTime"].ToString().ToDateTime();
                int totalUsageAmount = Convert.ToInt32(userSpellsData[i]["totalUsageAmount"].ToString());
                int levelUsageAmount = Convert.ToInt32(userSpellsData[i]["levelUsageAmount"].ToString());

                UserSpell userSpell = new UserSpell()
                {
                    spellId = i + 1,
                    amount = amount,
                    level = level,
                    lastUsedTime = lastUsedTime,
                    totalUsageAmount = totalUsageAmount,
                    levelUsageAmount = levelUsageAmount
                };

                this.userSpells.Add(userSpell);
            }
        }
    }
}
