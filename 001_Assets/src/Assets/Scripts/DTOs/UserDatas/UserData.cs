/*
 * Wraps the user record received as a UserDataDTO into a game-side object. The constructor copies
 * the plain fields, builds UserProgress, and turns the spell, skill and shield collections into
 * dictionaries keyed by spell type, skill type and episode id. Beside that in-memory state it
 * keeps several counters and flags in ObscuredPrefs, under the string constants at the end of the
 * class, so they persist outside the DTO. AddSpell and DoesUserHaveShield reach through the
 * PouSmash singleton, so its UserData, GamePanelView and EpisodeController must already be set.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.DTOs.ShieldData;
using BestHTTP.Extensions;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs.UserDatas
{
    public class UserData
    {

        /// <summary>
        /// The home base object is taken from the DTO as is, while progress is rebuilt through
        /// UserProgress, whose constructor also runs the chakra check. A null userSpells,
        /// userSkills or userShields on the DTO throws in the matching Deserialize call.
        /// </summary>
        public UserData(UserDataDTO userDataDto)
        {
            this.UserId = userDataDto.userId;
            this.UserName = userDataDto.userName;
            this.UserEmail = userDataDto.userEmail;
            this.PlatformUserId = userDataDto.platformUserId;
            this.LastLoginDate = userDataDto.lastLoginDate;
            this.LoginDayCount = userDataDto.loginDayCount;
            this.TotalLoginCount = userDataDto.totalLoginCount;
            this.TotalPaymentCount = userDataDto.totalPaymentCount;
            this.WaitingRefReward = userDataDto.waitingRefReward;
            this.ClaimedRefReward = userDataDto.claimedRefReward;
            this.LastConsecutiveLoginDate = userDataDto.lastConsecutiveLoginDate;
            this.ConsecutiveLoginCount = userDataDto.consecutiveLoginCount;
            this.LastDailyRewardClaimDate = userDataDto.lastDailyRewardClaimDate;
            this.LastRewardedVideoWatchTime = userDataDto.lastRewardedVideoWatchTime;
            this.AdFreeUser = userDataDto.adFreeUser;
            this.UserCurrency = userDataDto.userCurrency;
            this.UserProgress = new UserProgress(userDataDto.userProgress);
            this.UserHomeBase = userDataDto.userHomeBase;


            this.UserSpells = new Dictionary<PlayerSpellTypes, UserSpell>();
            this.UserSpells = this.DeserializeUserSpellsDict(userDataDto.userSpells);
            this.UserSkills = new Dictionary<PlayerSkillTypes, UserSkill>();
            this.UserSkills = this.DeserializeUserSkillsDict(userDataDto.userSkills);
            this.UserShields = new Dictionary<int, UserShields>();
            this.UserShields = this.DeserializeUserShieldsDict(userDataDto.userShields);
        }

        /// <summary>
        /// Keyed by episode id as an int; DoesUserHaveShield looks up the current episode here.
        /// </summary>
        public Dictionary<int, UserShields> UserShields { get; set; }

        public string UserId;
        public string UserName;
        public string UserEmail;
        public string PlatformUserId;
        public bool AdFreeUser;
        public DateTime LastLoginDate;
        public int LoginDayCount;
        public int ConsecutiveLoginCount;
        public int TotalLoginCount;
        public int TotalPaymentCount;
        public int WaitingRefReward;
        public int ClaimedRefReward;
        public DateTime LastConsecutiveLoginDate;
        public DateTime LastDailyRewardClaimDate;
        public DateTime LastRewardedVideoWatchTime;
        public UserCurrency UserCurrency;
        public UserProgress UserProgress;
        public Dictionary<PlayerSpellTypes, UserSpell> UserSpells;
        public Dictionary<PlayerSkillTypes, UserSkill> UserSkills;
        public UserHomeBase UserHomeBase;

        /// <summary>
        /// Counts whole days since the last daily reward claim on the game's clock. TimeSpan.Days
        /// drops the remainder, so a claim 1 day 23 hours ago gives 1, and a claim later than now
        /// gives zero or a negative count.
        /// </summary>
        public int GetPassedDayCountAfterTakingReward
        {
            get { return (PousmashUtil.PouSmashDateTimeNow - this.LastDailyRewardClaimDate).Days; }
        }

        /// <summary>
        /// Kept in ObscuredPrefs under a fixed key rather than in the DTO, so it persists locally
        /// on its own.
        /// </summary>
        public void SetUserNameChanged(bool value)
        {
            ObscuredPrefs.SetBool("UserNameChanged", value);
        }

        public bool IsUserNameChanged()
        {
            // An absent key means the name was never marked as changed, so false is returned
            // without reading.
            if (!ObscuredPrefs.HasKey("UserNameChanged")) return false;
            return ObscuredPrefs.GetBool("UserNameChanged");
        }

        /// <summary>
        /// Writes to the spell dictionary of the UserData held by PouSmash.Instance rather than
        /// through this, and mirrors the change into the game panel's SpellAmountDict. A new spell
        /// starts with the given amount and zero usage; an existing one only gets amount added,
        /// keeping its level and usage. Adding 3 to a spell held at 2 gives 5 in both dictionaries.
        /// </summary>
        public void AddSpell(PlayerSpellTypes spellType, int amount)
        {
            var spellToAdd =
                new UserSpell() { spellId = (int)spellType, amount = amount, lastUsedTime = DateTime.Now, totalUsageAmount = 0, levelUsageAmount = 0 };

            if (!PouSmash.Instance.UserData.UserSpells.ContainsKey((PlayerSpellTypes)spellToAdd.spellId))
            {
                PouSmash.Instance.UserData.UserSpells.Add((PlayerSpellTypes)spellToAdd.spellId, spellToAdd);
            }
            else
            {
                PouSmash.Instance.UserData.UserSpells[(PlayerSpellTypes)spellToAdd.spellId].amount += spellToAdd.amount;
            }

            // The panel counts get the same add-or-increment step; a missing key is created
            // holding the added amount.
            if (!PouSmash.Instance.GamePanelView.SpellAmountDict.ContainsKey((PlayerSpellTypes)spellToAdd.spellId))
            {
                PouSmash.Instance.GamePanelView.SpellAmountDict.Add((PlayerSpellTypes)spellToAdd.spellId, spellToAdd.amount);
            }
            else
            {
                PouSmash.Instance.GamePanelView.SpellAmountDict[(PlayerSpellTypes)spellToAdd.spellId] += spellToAdd.amount;
            }
        }

        /// <summary>
        /// Clears only totalUsageAmount; amount, level and levelUsageAmount are kept.
        /// </summary>
        public void ResetSpellsUsageAmounts()
        {
            foreach (var userSpell in UserSpells)
            {
                userSpell.Value.totalUsageAmount = 0;
            }
        }

        #region Same Level

        /// <summary>
        /// Counts consecutive starts of one level, with the stored level id and count moving
        /// together. Starting level 5 twice gives id 5 and count 2; starting level 6 next rewrites
        /// the pair to id 6 and count 1.
        /// </summary>
        public void SetSameLevelStartAmount(int levelId)
        {
            if (ObscuredPrefs.HasKey(SAME_LEVEL_START_ID_KEY) && ObscuredPrefs.GetInt(SAME_LEVEL_START_ID_KEY) == levelId && ObscuredPrefs.HasKey(SAME_LEVEL_START_AMOUNT_KEY))
            {
                ObscuredPrefs.SetInt(SAME_LEVEL_START_AMOUNT_KEY, ObscuredPrefs.GetInt(SAME_LEVEL_START_AMOUNT_KEY) + 1);
            }
            else
            {
                ObscuredPrefs.SetInt(SAME_LEVEL_START_ID_KEY, levelId);
                ObscuredPrefs.SetInt(SAME_LEVEL_START_AMOUNT_KEY, 1);
            }
        }

        /// <summary>
        /// Returns the count only when the stored level id matches; any other level, or no stored
        /// id, reads as 0.
        /// </summary>
        public int GetSameLevelStartAmount(int levelId)
        {
            if (ObscuredPrefs.HasKey(SAME_LEVEL_START_ID_KEY) && ObscuredPrefs.GetInt(SAME_LEVEL_START_ID_KEY) == levelId)
            {
                return ObscuredPrefs.GetInt(SAME_LEVEL_START_AMOUNT_KEY);
            }

            return 0;
        }

        /// <summary>
        /// Zeroes the count but keeps the stored level id, so the next start of that same level
        /// goes from 0 to 1 through the increment branch.
        /// </summary>
        public void ResetSameLevelStartAmount()
        {
            ObscuredPrefs.SetInt(SAME_LEVEL_START_AMOUNT_KEY, 0);
        }

        #endregion

        #region Total Level

        /// <summary>
        /// Increments a counter of all level starts, creating it at 1 the first time.
        /// </summary>
        public void IncreaseTotalLevelStartAmount()
        {
            if (ObscuredPrefs.HasKey(TOTAL_LEVEL_START_AMOUNT_KEY))
            {
                ObscuredPrefs.SetInt(TOTAL_LEVEL_START_AMOUNT_KEY, ObscuredPrefs.GetInt(TOTAL_LEVEL_START_AMOUNT_KEY) + 1);
            }
            else
            {
                ObscuredPrefs.SetInt(TOTAL_LEVEL_START_AMOUNT_KEY, 1);
            }
        }

        /// <summary>
        /// With no stored value this returns 1, while after ResetTotalLevelStartAmount it returns
        /// 0, so never-set and reset read differently.
        /// </summary>
        public int GetTotalLevelStartAmount()
        {
            if (ObscuredPrefs.HasKey(TOTAL_LEVEL_START_AMOUNT_KEY))
            {
                return ObscuredPrefs.GetInt(TOTAL_LEVEL_START_AMOUNT_KEY);
            }

            return 1;
        }

        public void ResetTotalLevelStartAmount()
        {
            ObscuredPrefs.SetInt(TOTAL_LEVEL_START_AMOUNT_KEY, 0);
        }

        #endregion


        /// <summary>
        /// The NotNull attribute only documents the expectation, and a null list throws at Count.
        /// When two entries share a spellId the first is kept, and the stored values are the same
        /// UserSpell objects as in the list.
        /// </summary>
        public Dictionary<PlayerSpellTypes, UserSpell> DeserializeUserSpellsDict([NotNull] List<UserSpell> userSpellsDto)
        {
            var userSpells = new Dictionary<PlayerSpellTypes, UserSpell>();
            for (int i = 0; i < userSpellsDto.Count; i++)
            {
                if (!userSpells.ContainsKey((PlayerSpellTypes)userSpellsDto[i].spellId))
                {
                    userSpells.Add((PlayerSpellTypes)userSpellsDto[i].spellId, userSpellsDto[i]);
                }
            }

            return userSpells;
        }

        /// <summary>
        /// Same rule as the spell version: the first skill per skillId is kept and later repeats
        /// are ignored.
        /// </summary>
        public Dictionary<PlayerSkillTypes, UserSkill> DeserializeUserSkillsDict([NotNull] List<UserSkill> userSkillsDto)
        {
            var userSkills = new Dictionary<PlayerSkillTypes, UserSkill>();
            for (int i = 0; i < userSkillsDto.Count; i++)
            {
                if (!userSkills.ContainsKey((PlayerSkillTypes)userSkillsDto[i].skillId))
                {
                    userSkills.Add((PlayerSkillTypes)userSkillsDto[i].skillId, userSkillsDto[i]);
                }
            }

            return userSkills;
        }

        /// <summary>
        /// Unlike the spell and skill versions, each kept entry becomes a new UserShields object;
        /// the first entry per episodeId wins.
        /// </summary>
        public Dictionary<int, UserShields> DeserializeUserShieldsDict([NotNull] UserShieldsDto[] userShieldsDto)
        {
            var userShieldsDict = new Dictionary<int, UserShields>();
            for (int i = 0; i < userShieldsDto.Length; i++)
            {
                if (!userShieldsDict.ContainsKey(userShieldsDto[i].episodeId))
                {
                    userShieldsDict.Add(userShieldsDto[i].episodeId, new UserShields(userShieldsDto[i]));
                }
            }

            return userShieldsDict;
        }

        /// <summary>
        /// False when no flag was ever stored for the episode, otherwise the stored flag;
        /// UserProgress.CheckNewChakraOpened first sets it.
        /// </summary>
        public bool IsChakraNewlyOpened(EpisodeTypes episodeType)
        {
            if (this.UserProgress.HasChakraNewlyOpenedKeyExist(episodeType) && this.UserProgress.GetChakraNewlyOpened(episodeType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when an entry for the current episode exists and is not null; the episode enum
        /// is cast to int to match the dictionary key.
        /// </summary>
        public bool DoesUserHaveShield()
        {
            if (this.UserShields.Count > 0 && this.UserShields.ContainsKey((int)PouSmash.Instance.EpisodeController.CurrentEpisode) && this.UserShields[(int)PouSmash.Instance.EpisodeController.CurrentEpisode] != null) return true;

            return false;
        }

        /// <summary>
        /// Compares against chiEnergy only; a cost equal to the balance counts as affordable, so
        /// 100 against 100 is true.
        /// </summary>
        public bool CheckCostIsAffordable(int cost)
        {
            return UserCurrency.chiEnergy >= cost;
        }

        /// <summary>
        /// Key names for the ObscuredPrefs counters above; changing them leaves values already
        /// stored under the old names unread.
        /// </summary>
        public const string SAME_LEVEL_START_ID_KEY = "SetSameLevelStart_LevelId";

        public const string SAME_LEVEL_START_AMOUNT_KEY = "SetSameLevelStart_Amount";

        public const string TOTAL_LEVEL_START_AMOUNT_KEY = "SetTotalLevelStart_Amount";
    }
}
