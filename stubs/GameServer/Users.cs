// Stand-in for PouSmash's game server: the users kept in memory and the user data answered at login.

using System;
using System.Collections.Generic;
using System.Linq;
using PouSmashLibrary.Data.Helpers.Enums;

namespace GameServer
{
    public class UserSpell
    {
        public int Amount;
        public int Level = 1;
        public DateTime LastUsedTime;
        public int TotalUsageAmount;
        public int LevelUsageAmount;
    }

    public class UserSkill
    {
        public int Level = 1;
        public DateTime LastUsedTime;
        public int UsageAmount;
    }

    public class SurvivalRecord
    {
        public int HighScore;
        public int MaxReachedWave;
        public DateTime LastPlayedTime;
    }

    public class AchievementProgress
    {
        public int Progress;
        public bool IsClaimed;
    }

    public class User
    {
        public string Id;
        public string DeviceId;
        public string Name;
        public string Email = "";
        public string FacebookId;
        public string NotificationId;
        public Dictionary<string, string> Referrer = new Dictionary<string, string>();
        public int PlatformType;
        public int Chi;
        public Dictionary<int, UserSpell> Spells = new Dictionary<int, UserSpell>();
        public Dictionary<int, UserSkill> Skills = new Dictionary<int, UserSkill>();
        public Dictionary<int, int> ShieldTypes = new Dictionary<int, int>();
        public Dictionary<int, int> ShieldHealth = new Dictionary<int, int>();
        public int HomeBaseLevel = 1;
        public Dictionary<int, int> Stars = new Dictionary<int, int>();
        public Dictionary<int, SurvivalRecord> Survival = new Dictionary<int, SurvivalRecord>();
        public int MaxAchievedLevelId;
        public int LastPlayedLevelId;
        public int LastPlayedEpisodeId = 1;
        public int TutorialStep;
        public DateTime LastLoginDate;
        public DateTime LastConsecutiveLoginDate;
        public int LoginDayCount;
        public int ConsecutiveLoginCount;
        public int TotalLoginCount;
        public int TotalPaymentCount;
        public DateTime LastDailyRewardClaimDate;
        public int DailyRewardDay;
        public DateTime LastRewardedVideoWatchTime;
        public bool AdFree;
        public HashSet<ProductTypes> BoughtProducts = new HashSet<ProductTypes>();
        // Earned by a finished level or survival run, added to chi (and spells) by claimWaitingUserRewards.
        public int WaitingChi;
        public int WaitingSpellId;
        public int WaitingSpellAmount;
        public int WaitingRefReward;
        public int ClaimedRefReward;
        public Dictionary<string, AchievementProgress> Achievements = new Dictionary<string, AchievementProgress>();
        public List<string> Mails = new List<string>();
        // The episode startSurvival began, for the finishSurvival that follows.
        public int PlayingEpisodeId = 1;

        public User(string id, Settings settings)
        {
            Id = id;
            Name = "Player" + id;
            Chi = settings.Chi;
            TutorialStep = settings.TutorialStep;
            foreach (var spell in GameConfig.Spells)
            {
                Spells[(int)spell] = new UserSpell { Amount = settings.Spells };
            }
            foreach (var skill in GameConfig.Skills)
            {
                Skills[(int)skill] = new UserSkill();
            }
            for (int level = 1; level <= settings.LevelsPassed; level++)
            {
                Stars[level] = 3;
            }
            MaxAchievedLevelId = settings.LevelsPassed;
            LastPlayedLevelId = settings.LevelsPassed;
            LastPlayedEpisodeId = GameConfig.EpisodeOfLevel(Math.Max(settings.LevelsPassed, 1));
        }

        public object Currency()
        {
            return new { chiEnergy = Chi };
        }

        public object OwnedShield(int episode)
        {
            return new { episodeId = episode, shield = new { shieldType = ShieldTypes[episode], remainingHealth = ShieldHealth[episode] } };
        }

        public int SurvivalScore()
        {
            return Survival.Values.Sum(record => record.HighScore);
        }

        // The login answer (UserDataDTO). userSpells / userSkills are arrays in id order from 1: the client also reads
        // them by position, entry i being spell / skill i + 1 (UserDataDTO.DeserializeUserSpellsandSkills).
        public object Data()
        {
            return new
            {
                userId = Id,
                userName = Name,
                userEmail = Email,
                platformUserId = FacebookId ?? "",
                lastLoginDate = LastLoginDate,
                loginDayCount = LoginDayCount,
                consecutiveLoginCount = ConsecutiveLoginCount,
                totalLoginCount = TotalLoginCount,
                totalPaymentCount = TotalPaymentCount,
                waitingRefReward = WaitingRefReward,
                claimedRefReward = ClaimedRefReward,
                lastConsecutiveLoginDate = LastConsecutiveLoginDate,
                lastDailyRewardClaimDate = LastDailyRewardClaimDate,
                lastRewardedVideoWatchTime = LastRewardedVideoWatchTime,
                adFreeUser = AdFree,
                userCurrency = Currency(),
                userProgress = new
                {
                    lastPlayedLevelId = LastPlayedLevelId,
                    lastPlayedEpisodeId = LastPlayedEpisodeId,
                    maxAchievedLevelId = MaxAchievedLevelId,
                    maxAchievedTutorialStep = TutorialStep,
                    achievementsProgress = Achievements.Select(a => new { achievementId = a.Key, achievementProgress = a.Value.Progress, isClaimed = a.Value.IsClaimed }).ToArray(),
                    levelStarCounts = Stars.OrderBy(s => s.Key).Select(s => new { levelId = s.Key, levelStarCount = s.Value }).ToArray(),
                    survivalProgress = Survival.Select(s => new { episodeId = s.Key, maxReachedWave = s.Value.MaxReachedWave, highScore = s.Value.HighScore, lastPlayedTime = s.Value.LastPlayedTime }).ToArray()
                },
                userSpells = Spells.OrderBy(s => s.Key).Select(s => new
                {
                    spellId = s.Key,
                    amount = s.Value.Amount,
                    level = s.Value.Level,
                    lastUsedTime = s.Value.LastUsedTime,
                    totalUsageAmount = s.Value.TotalUsageAmount,
                    levelUsageAmount = s.Value.LevelUsageAmount
                }).ToArray(),
                userSkills = Skills.OrderBy(s => s.Key).Select(s => new
                {
                    skillId = s.Key,
                    level = s.Value.Level,
                    lastUsedTime = s.Value.LastUsedTime,
                    usageAmount = s.Value.UsageAmount
                }).ToArray(),
                userHomeBase = new { level = HomeBaseLevel },
                userShields = ShieldTypes.Keys.OrderBy(e => e).Select(OwnedShield).ToArray()
            };
        }
    }

    public class Users
    {
        readonly List<User> _users = new List<User>();
        readonly Settings _settings;
        int _lastId;

        public Users(Settings settings)
        {
            _settings = settings;
        }

        public IEnumerable<User> All
        {
            get { return _users; }
        }

        public User Create()
        {
            var user = new User((++_lastId).ToString(), _settings);
            _users.Add(user);
            return user;
        }

        public User ById(string id)
        {
            return _users.FirstOrDefault(u => u.Id == id);
        }

        // The latest account on the device.
        public User ByDevice(string deviceId)
        {
            return _users.LastOrDefault(u => u.DeviceId == deviceId);
        }

        public User ByFacebook(string facebookId)
        {
            return _users.FirstOrDefault(u => u.FacebookId == facebookId);
        }

        public void Delete(User user)
        {
            _users.Remove(user);
        }
    }
}
