// Stand-in for PouSmash's game server: the answer to every path the game calls (ConnectionController.cs).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PouSmashLibrary.Data.Helpers.Enums;

namespace GameServer
{
    public class Server
    {
        readonly Settings _settings;
        readonly Users _users;

        // What the server recorded, for the tests
        public Users Users => _users;
        readonly Dictionary<string, Func<Request, object>> _routes;

        public Server(Settings settings)
        {
            _settings = settings;
            _users = new Users(settings);
            _routes = new Dictionary<string, Func<Request, object>>
            {
                { "/common/getServerVersionInfo", GetServerVersionInfo },
                { "/common/getClientConfig", r => new { clientConfigData = GameConfig.Build(DateTime.UtcNow), ServerReturnCode = 0 } },
                { "/account/checkUserExist", CheckUserExist },
                { "/account/registerUser", RegisterUser },
                { "/account/registerUserWithFacebook", RegisterUserWithFacebook },
                { "/account/loginUser", LoginUser },
                { "/account/updateUserName", UpdateUserName },
                { "/account/setUserNotificationId", r => Me(r).NotificationId = r.Str("userNotificationId") },
                { "/account/setUserTutorialStep", r => Me(r).TutorialStep = r.Int("tutorialStep", ErrorCodes.MissingTutorialStep) },
                { "/account/setUserReferrerAdjust", SetUserReferrerAdjust },
                { "/account/setUserReferrerBranch", SetUserReferrerBranch },
                { "/logic/claimDailyReward", ClaimDailyReward },
                { "/logic/setLastRewardedVideoWatchTime", SetLastRewardedVideoWatchTime },
                { "/logic/addEnergy", r => AddChi(Me(r), r.Int("increaseAmount")) },
                { "/logic/useEnergy", UseEnergy },
                { "/logic/purchaseSpell", PurchaseSpell },
                { "/logic/upgradeSpell", UpgradeSpell },
                { "/logic/useSpell", UseSpell },
                { "/logic/upgradeSkill", UpgradeSkill },
                { "/logic/useSkill", UseSkill },
                { "/logic/upgradeHomeBase", UpgradeHomeBase },
                { "/logic/startLevel", StartLevel },
                { "/logic/finishLevel", FinishLevel },
                { "/logic/startBonusLevel", r => SyncSpells(Me(r), r) },
                { "/logic/finishBonusLevel", r => SyncSpells(Me(r), r) },
                { "/logic/startSurvival", StartSurvival },
                { "/logic/finishSurvival", FinishSurvival },
                { "/logic/buyShield", BuyShield },
                { "/logic/claimWaitingUserRewards", ClaimWaitingUserRewards },
                { "/logic/claimAchievementReward", ClaimAchievementReward },
                { "/logic/setAchievementProgress", SetAchievementProgress },
                { "/logic/setMultipleAchievementsProgress", SetMultipleAchievementsProgress },
                { "/ranking/getLeaderboards", GetLeaderboards },
                { "/social/convertAccountToFacebook", ConvertAccountToFacebook },
                { "/social/overrideAccountToFacebook", OverrideAccountToFacebook },
                { "/social/overrideFacebookToAccount", OverrideFacebookToAccount },
                { "/service/sendMail", SendMail },
                { "/payment/purchasePackUnity", PurchasePackUnity },
                { "/payment/checkProductsEligibility", CheckProductsEligibility },
                { "/debug/addEnergy", r => AddChi(Me(r), r.Int("increaseAmount")) },
                { "/debug/resetEnergy", r => AddChi(Me(r), -Me(r).Chi) },
                { "/debug/unlockAllLevels", r => Me(r).MaxAchievedLevelId = GameConfig.LevelCount },
                { "/debug/setUserConsecutiveLoginCount", r => Me(r).ConsecutiveLoginCount = r.Int("newUserConsecutiveLoginCount") },
                { "/debug/resetDailyRewardClaimDate", r => Me(r).LastDailyRewardClaimDate = DateTime.MinValue },
                { "/debug/deleteAccount", r => { _users.Delete(Me(r)); return true; } },
                { "/debug/resetTutorial", r => Me(r).TutorialStep = 0 },
                { "/debug/finishTutorial", r => Me(r).TutorialStep = (int)TutorialSteps.Completed },
                { "/debug/setUserMaxAchievedLevel", r => Me(r).MaxAchievedLevelId = Math.Clamp(r.Int("maxAchievedLevel"), 0, GameConfig.LevelCount) },
                { "/debug/resetAchievements", r => { Me(r).Achievements.Clear(); return true; } }
            };
        }

        public object Handle(Request request)
        {
            if (request.Path == "/data/serverStatus.json")
            {
                return new { ServerStatus = _settings.Maintenance ? 1 : 0 };
            }
            if (request.Path.StartsWith(Bundles.PathPrefix))
            {
                return Bundles.Answer(request.Path);
            }
            // The cinematics' videos ({cinematicsRootUrl}/{resolution}/{name}.mp4): there, under their names.
            if (request.Path.StartsWith("/cinematics/"))
            {
                return request.Path.Substring(request.Path.LastIndexOf('/') + 1);
            }
            Func<Request, object> route;
            if (!_routes.TryGetValue(request.Path, out route))
            {
                throw new ApiError(ErrorCodes.NotImplemented, 404);
            }
            return route(request);
        }

        // The requesting user: "userId" (which the request helper adds to every request from PlayerPrefs "ID", and
        // loginUser and the form posts send themselves), or "id".
        User Me(Request request)
        {
            string id = request.Get("userId") ?? request.Get("id") ?? throw new ApiError(ErrorCodes.MissingUserId);
            return _users.ById(id) ?? throw new ApiError(ErrorCodes.InvalidUserSession, 404);
        }

        static void Pay(User user, int cost)
        {
            if (user.Chi < cost)
            {
                throw new ApiError(ErrorCodes.NotEnoughBudget);
            }
            user.Chi -= cost;
        }

        static object AddChi(User user, int amount)
        {
            user.Chi = Math.Max(0, user.Chi + amount);
            return new { userCurrency = user.Currency() };
        }

        static UserSpell Spell(User user, Request request)
        {
            UserSpell spell;
            if (!user.Spells.TryGetValue(request.Int("spellId", ErrorCodes.MissingSpellId), out spell))
            {
                throw new ApiError(ErrorCodes.InvalidSpellId);
            }
            return spell;
        }

        static int Episode(Request request)
        {
            int episode = request.Int("episodeId", ErrorCodes.MissingEpisodeId);
            return episode >= 1 && episode <= GameConfig.EpisodeCount ? episode : throw new ApiError(ErrorCodes.InvalidEpisodeId);
        }

        // spellList: the JSON list of {id, amount} of the spells taken into the level, with what is left of each.
        static object SyncSpells(User user, Request request)
        {
            try
            {
                foreach (var item in JArray.Parse(request.Str("spellList", ErrorCodes.MissingSpellList)))
                {
                    UserSpell spell;
                    if (user.Spells.TryGetValue((int)(item["id"] ?? item["spellId"]), out spell))
                    {
                        spell.Amount = Math.Max(0, (int)item["amount"]);
                    }
                }
            }
            catch (Exception exception) when (!(exception is ApiError))
            {
                throw new ApiError(ErrorCodes.InvalidSpellList);
            }
            return new { userSpells = user.Spells.Select(s => new { spellId = s.Key, amount = s.Value.Amount }).ToArray() };
        }

        // A finished level or survival run may also report the health left on the episode's shield.
        static void UpdateShield(User user, Request request, int episode)
        {
            string health = request.Get("remainingShieldHealth");
            if (health == null || !user.ShieldTypes.ContainsKey(episode))
            {
                return;
            }
            user.ShieldHealth[episode] = int.Parse(health, CultureInfo.InvariantCulture);
            if (user.ShieldHealth[episode] <= 0)
            {
                user.ShieldTypes.Remove(episode);
                user.ShieldHealth.Remove(episode);
            }
        }

        static object Rewards(int starChi, int extraChi, int spellId, int spellAmount)
        {
            return new
            {
                chiEnergyReward = new { starChiEnergyReward = starChi, extraChiEnergyReward = extraChi },
                extraUserReward = new { spellId, amount = spellAmount }
            };
        }

        object GetServerVersionInfo(Request request)
        {
            request.Str("clientVersion", ErrorCodes.MissingClientVersion);
            string url = "http://localhost:" + _settings.Port;
            return new
            {
                assetBundleUrl = url + Bundles.PathPrefix.TrimEnd('/'),
                serverUrl = url,
                optionalVersion = _settings.LatestVersion,
                requiredVersion = _settings.RequiredVersion
            };
        }

        object CheckUserExist(Request request)
        {
            var user = _users.ByDevice(request.Str("deviceUniqueId", ErrorCodes.MissingDeviceUniqueId));
            return new { id = (user ?? throw new ApiError(ErrorCodes.MissingUserData, 404)).Id };
        }

        object RegisterUser(Request request)
        {
            string device = request.Str("deviceUniqueId", ErrorCodes.MissingDeviceUniqueId);
            int platform = request.Int("platformType", ErrorCodes.MissingDeviceType);
            var user = _users.Create();
            user.DeviceId = device;
            user.PlatformType = platform;
            return new { id = user.Id };
        }

        // A Facebook login: the account already linked to this Facebook id, or a new one.
        object RegisterUserWithFacebook(Request request)
        {
            string device = request.Str("deviceUniqueId", ErrorCodes.MissingDeviceUniqueId);
            string facebookId = request.Str("platformUserId", ErrorCodes.MissingPlatformUserId);
            var user = _users.ByFacebook(facebookId) ?? _users.Create();
            user.FacebookId = facebookId;
            user.DeviceId = device;
            return new { id = user.Id };
        }

        object LoginUser(Request request)
        {
            string device = request.Get("deviceUniqueId");
            User user;
            if (request.Get("userId") != null || request.Get("id") != null)
            {
                user = Me(request);
            }
            else
            {
                user = _users.ByDevice(device ?? throw new ApiError(ErrorCodes.MissingUserId)) ?? throw new ApiError(ErrorCodes.MissingUserData, 404);
            }

            var now = DateTime.UtcNow;
            if (user.LastLoginDate.Date != now.Date)
            {
                user.LoginDayCount++;
                user.ConsecutiveLoginCount = user.LastLoginDate.Date == now.Date.AddDays(-1) ? user.ConsecutiveLoginCount + 1 : 1;
                user.LastConsecutiveLoginDate = now;
            }
            user.TotalLoginCount++;
            user.LastLoginDate = now;
            user.DeviceId = device ?? user.DeviceId;
            return user.Data();
        }

        object UpdateUserName(Request request)
        {
            var user = Me(request);
            string name = request.Str("newUserName", ErrorCodes.MissingUserName);
            if (_users.All.Any(u => u != user && u.Name == name))
            {
                throw new ApiError(ErrorCodes.UsernameAlreadyOwned);
            }
            user.Name = name;
            return new { userName = name };
        }

        object SetUserReferrerAdjust(Request request)
        {
            var user = Me(request);
            user.Referrer["refId"] = request.Str("refId");
            user.Referrer["subRefId"] = request.Get("subRefId") ?? "";
            return user.Referrer;
        }

        // A referred user gets the grace reward waiting (the client shows Config.graceChiEnergyReward).
        object SetUserReferrerBranch(Request request)
        {
            var user = Me(request);
            foreach (string field in new[] { "refCampaign", "refChannel", "refFeature", "refUserId" })
            {
                if (request.Get(field) != null)
                {
                    user.Referrer[field] = request.Get(field);
                }
            }
            user.WaitingRefReward = GameConfig.GraceChiEnergyReward;
            return new { waitingRefReward = user.WaitingRefReward };
        }

        // The reward of the day of the login streak (ConsecutiveLoginCount, as the popup shows), once a day.
        object ClaimDailyReward(Request request)
        {
            var user = Me(request);
            var now = DateTime.UtcNow;
            if ((now - user.LastDailyRewardClaimDate).TotalDays < 1)
            {
                throw new ApiError(ErrorCodes.DailyRewardAlreadyClaimed);
            }
            int day = Math.Clamp(user.ConsecutiveLoginCount, 1, GameConfig.DailyRewards.Length);
            user.Chi += GameConfig.DailyRewards[day - 1];
            user.LastDailyRewardClaimDate = now;
            return new { userCurrency = user.Currency(), lastDailyRewardClaimDate = now, day };
        }

        // The client sends DateTime.ToString() in its own culture.
        object SetLastRewardedVideoWatchTime(Request request)
        {
            var user = Me(request);
            string text = request.Str("lastRewardedVideoWatchTime");
            DateTime time;
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out time) &&
                !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                throw new ApiError(ErrorCodes.MissingParameter);
            }
            user.LastRewardedVideoWatchTime = time;
            return new { lastRewardedVideoWatchTime = time };
        }

        object UseEnergy(Request request)
        {
            var user = Me(request);
            Pay(user, request.Int("decreaseAmount"));
            return new { userCurrency = user.Currency() };
        }

        object PurchaseSpell(Request request)
        {
            var user = Me(request);
            var spell = Spell(user, request);
            int amount = request.Get("increaseAmount") == null ? 1 : request.Int("increaseAmount");
            Pay(user, GameConfig.SpellPurchaseCost(spell.Level) * amount);
            spell.Amount += amount;
            return new
            {
                userCurrency = user.Currency(),
                userSpell = new { spellId = request.Int("spellId"), level = spell.Level, amount = spell.Amount }
            };
        }

        // isPurchasedUpgrade=1: paid in the store with money, so no chi is taken.
        object UpgradeSpell(Request request)
        {
            var user = Me(request);
            var spell = Spell(user, request);
            if (spell.Level >= GameConfig.MaxSpellLevel)
            {
                throw new ApiError(ErrorCodes.SpellAlreadyMaxed);
            }
            if (!request.Flag("isPurchasedUpgrade"))
            {
                Pay(user, GameConfig.SpellUpgradeCost(spell.Level + 1));
            }
            spell.Level++;
            spell.LevelUsageAmount = 0;
            return new { userCurrency = user.Currency(), level = spell.Level };
        }

        object UseSpell(Request request)
        {
            var user = Me(request);
            var spell = Spell(user, request);
            if (spell.Amount < 1)
            {
                throw new ApiError(ErrorCodes.NotEnoughSpellAmount);
            }
            spell.Amount--;
            spell.TotalUsageAmount++;
            spell.LevelUsageAmount++;
            spell.LastUsedTime = DateTime.UtcNow;
            return new { userSpell = new { spellId = request.Int("spellId"), level = spell.Level, amount = spell.Amount } };
        }

        UserSkill Skill(User user, Request request)
        {
            UserSkill skill;
            if (!user.Skills.TryGetValue(request.Int("skillId", ErrorCodes.MissingSkillId), out skill))
            {
                throw new ApiError(ErrorCodes.InvalidSkillId);
            }
            return skill;
        }

        object UpgradeSkill(Request request)
        {
            var user = Me(request);
            var skill = Skill(user, request);
            if (skill.Level >= GameConfig.MaxSkillLevel)
            {
                throw new ApiError(ErrorCodes.SkillAlreadyMaxed);
            }
            Pay(user, GameConfig.SkillCost(skill.Level + 1));
            skill.Level++;
            return new { userCurrency = user.Currency(), level = skill.Level };
        }

        object UseSkill(Request request)
        {
            var skill = Skill(Me(request), request);
            skill.UsageAmount++;
            skill.LastUsedTime = DateTime.UtcNow;
            return new { userSkill = new { skillId = request.Int("skillId"), level = skill.Level, usageAmount = skill.UsageAmount } };
        }

        object UpgradeHomeBase(Request request)
        {
            var user = Me(request);
            if (user.HomeBaseLevel >= GameConfig.MaxHomeBaseLevel)
            {
                throw new ApiError(ErrorCodes.HomeBaseAlreadyMaxed);
            }
            Pay(user, GameConfig.HomeBaseCost(user.HomeBaseLevel + 1));
            user.HomeBaseLevel++;
            return new { userCurrency = user.Currency(), level = user.HomeBaseLevel };
        }

        object StartLevel(Request request)
        {
            var user = Me(request);
            int levelId = request.Int("levelId", ErrorCodes.MissingLevelId);
            if (levelId < 1 || levelId > GameConfig.LevelCount)
            {
                throw new ApiError(ErrorCodes.InvalidLevelId);
            }
            int episode = Episode(request);
            SyncSpells(user, request);
            user.LastPlayedLevelId = levelId;
            user.LastPlayedEpisodeId = episode;
            return new { levelId, episodeId = episode };
        }

        // A won level stores its stars (by the base health left: all of it 3, two thirds 2, less 1), raises the max
        // achieved level, and leaves its reward waiting: 10 chi per newly earned star plus the chi gathered in the
        // level, and a spell on first passing every 5th level.
        object FinishLevel(Request request)
        {
            var user = Me(request);
            int result = request.Int("levelResult", ErrorCodes.MissingLevelResult);
            int levelId = request.Int("levelId", ErrorCodes.MissingLevelId);
            if (levelId < 1 || levelId > GameConfig.LevelCount)
            {
                throw new ApiError(ErrorCodes.InvalidLevelId);
            }
            int episode = Episode(request);
            int extraChi = request.Get("extraChiEnergyReward") == null ? 0 : request.Int("extraChiEnergyReward");
            int health = request.Int("remainingHomeBaseHealth", ErrorCodes.MissingRemainingHomeBaseHealth);
            SyncSpells(user, request);
            UpdateShield(user, request, episode);
            user.LastPlayedLevelId = levelId;
            user.LastPlayedEpisodeId = episode;

            int stars = 0, starChi = 0, spellId = 0, spellAmount = 0;
            if (result == (int)LevelResults.Succeeded)
            {
                int maxHealth = GameConfig.HomeBaseHealth(user.HomeBaseLevel);
                stars = health * 3 >= maxHealth * 3 ? 3 : health * 3 >= maxHealth * 2 ? 2 : 1;
                int previous;
                user.Stars.TryGetValue(levelId, out previous);
                starChi = Math.Max(0, stars - previous) * GameConfig.StarChiEnergyReward;
                user.Stars[levelId] = Math.Max(stars, previous);
                if (levelId > user.MaxAchievedLevelId)
                {
                    user.MaxAchievedLevelId = levelId;
                    if (levelId % 5 == 0)
                    {
                        spellId = (int)GameConfig.Spells[(levelId / 5 - 1) % GameConfig.Spells.Length];
                        spellAmount = 1;
                    }
                }
                user.WaitingChi += starChi + extraChi;
                user.WaitingSpellId = spellId;
                user.WaitingSpellAmount = spellAmount;
            }
            else
            {
                extraChi = 0;
            }
            return new
            {
                levelRewards = new { levelId, levelStarCount = stars, userRewards = Rewards(starChi, extraChi, spellId, spellAmount) },
                isExtraRewardExist = spellAmount > 0,
                userCurrency = user.Currency()
            };
        }

        object StartSurvival(Request request)
        {
            var user = Me(request);
            int episode = Episode(request);
            SyncSpells(user, request);
            user.PlayingEpisodeId = episode;
            return new { episodeId = episode };
        }

        // A survival run (of the episode startSurvival began) records its high score and wave, and leaves
        // one chi per 10 points plus the chi gathered waiting.
        object FinishSurvival(Request request)
        {
            var user = Me(request);
            int points = request.Int("survivalPoint", ErrorCodes.MissingSurvivalPoint);
            int wave = request.Int("reachedWave", ErrorCodes.MissingSurvivalWave);
            int extraChi = request.Get("extraChiEnergyReward") == null ? 0 : request.Int("extraChiEnergyReward");
            int episode = user.PlayingEpisodeId;
            SyncSpells(user, request);
            UpdateShield(user, request, episode);

            SurvivalRecord record;
            if (!user.Survival.TryGetValue(episode, out record))
            {
                user.Survival[episode] = record = new SurvivalRecord();
            }
            bool isHighScore = points > record.HighScore;
            record.HighScore = Math.Max(record.HighScore, points);
            record.MaxReachedWave = Math.Max(record.MaxReachedWave, wave);
            record.LastPlayedTime = DateTime.UtcNow;

            int starChi = points / GameConfig.SurvivalPointsPerChi;
            user.WaitingChi += starChi + extraChi;
            return new
            {
                survivalRewards = new { episodeId = episode, highScore = record.HighScore, userRewards = Rewards(starChi, extraChi, 0, 0) },
                isHighScore,
                userCurrency = user.Currency()
            };
        }

        // isVideoWatched=1: earned by watching an ad, so no chi is taken.
        object BuyShield(Request request)
        {
            var user = Me(request);
            int episode = Episode(request);
            int type = request.Int("shieldType", ErrorCodes.MissingShieldType);
            if (!GameConfig.ShieldTypes.Contains(type))
            {
                throw new ApiError(ErrorCodes.InvalidShieldType);
            }
            int owned;
            if (user.ShieldTypes.TryGetValue(episode, out owned) && owned >= type)
            {
                throw new ApiError(ErrorCodes.ShieldAlreadyOwned);
            }
            Pay(user, request.Flag("isVideoWatched") ? 0 : GameConfig.ShieldCost(episode, type));
            user.ShieldTypes[episode] = type;
            user.ShieldHealth[episode] = GameConfig.ShieldHealth(type);
            return new { ownedShield = user.OwnedShield(episode), userCurrency = user.Currency() };
        }

        // The waiting reward of the last level or survival run; doubled (watchVideoRewardMultiplier) after an ad.
        object ClaimWaitingUserRewards(Request request)
        {
            var user = Me(request);
            int chi = (int)(user.WaitingChi * (request.Flag("isVideoWatched") ? GameConfig.WatchVideoRewardMultiplier : 1));
            user.Chi += chi;
            UserSpell spell;
            if (user.WaitingSpellAmount > 0 && user.Spells.TryGetValue(user.WaitingSpellId, out spell))
            {
                spell.Amount += user.WaitingSpellAmount;
            }
            user.WaitingChi = user.WaitingSpellId = user.WaitingSpellAmount = 0;
            return new { userCurrency = user.Currency(), claimedChiEnergy = chi };
        }

        static GameConfig.Achievement Achievement(string id)
        {
            return GameConfig.Achievements.FirstOrDefault(a => a.Id == id) ?? throw new ApiError(ErrorCodes.InvalidAchievementId);
        }

        static AchievementProgress Progress(User user, string id)
        {
            AchievementProgress progress;
            if (!user.Achievements.TryGetValue(id, out progress))
            {
                user.Achievements[id] = progress = new AchievementProgress();
            }
            return progress;
        }

        // Adds the achievement's chi reward once.
        static int Claim(User user, GameConfig.Achievement achievement)
        {
            var progress = Progress(user, achievement.Id);
            if (progress.IsClaimed)
            {
                return 0;
            }
            progress.IsClaimed = true;
            user.Chi += achievement.Reward;
            return achievement.Reward;
        }

        object ClaimAchievementReward(Request request)
        {
            var user = Me(request);
            var achievement = Achievement(request.Str("achievementId", ErrorCodes.MissingAchievementId));
            if (Claim(user, achievement) == 0)
            {
                throw new ApiError(ErrorCodes.InvalidAchievementId);
            }
            return new { userCurrency = user.Currency() };
        }

        object SetAchievementProgress(Request request)
        {
            var user = Me(request);
            var achievement = Achievement(request.Str("achievementId", ErrorCodes.MissingAchievementId));
            var progress = Progress(user, achievement.Id);
            progress.Progress = request.Int("achievementProgress", ErrorCodes.MissingAchievementProgress);
            return new { achievementId = achievement.Id, achievementProgress = progress.Progress, isClaimed = progress.IsClaimed };
        }

        // achievementList: a JSON list of {achievementId, achievementProgress}; the achievements it completes pay their reward,
        // and the answer (a UserCurrency) is the chi so earned.
        object SetMultipleAchievementsProgress(Request request)
        {
            var user = Me(request);
            JArray list;
            try
            {
                list = JArray.Parse(request.Str("achievementList", ErrorCodes.MissingAchievementId));
            }
            catch (Newtonsoft.Json.JsonException)
            {
                throw new ApiError(ErrorCodes.InvalidAchievementId);
            }
            int earned = 0;
            foreach (var item in list)
            {
                var achievement = Achievement((string)item["achievementId"]);
                var progress = Progress(user, achievement.Id);
                progress.Progress = (int)(item["achievementProgress"] ?? item["progress"] ?? 0);
                if (progress.Progress >= achievement.Target)
                {
                    earned += Claim(user, achievement);
                }
            }
            return new { chiEnergy = earned };
        }

        // Every user by survival score (the sum of their episodes' high scores).
        object GetLeaderboards(Request request)
        {
            return _users.All.OrderByDescending(u => u.SurvivalScore()).ThenBy(u => int.Parse(u.Id))
                .Select((u, i) => new { rank = i + 1, userId = u.Id, userName = u.Name, score = u.SurvivalScore() }).ToArray();
        }

        // Links the guest account to Facebook (71 when the Facebook id or the account is already linked elsewhere).
        // The chi reward is added here: the client only shows it (ChiEnergyController.IncreaseChiEnergy).
        object ConvertAccountToFacebook(Request request)
        {
            var user = Me(request);
            string facebookId = request.Str("platformUserId", ErrorCodes.MissingPlatformUserId);
            var owner = _users.ByFacebook(facebookId);
            if ((owner != null && owner != user) || (user.FacebookId != null && user.FacebookId != facebookId))
            {
                throw new ApiError(ErrorCodes.AlreadyConnectedWithFacebook);
            }
            user.FacebookId = facebookId;
            user.Chi += GameConfig.FbLoginChiEnergyReward;
            return new { platformUserId = facebookId };
        }

        // This device goes over to the account linked with the Facebook id.
        object OverrideAccountToFacebook(Request request)
        {
            var user = Me(request);
            var owner = _users.ByFacebook(request.Str("platformUserId", ErrorCodes.MissingPlatformUserId)) ?? throw new ApiError(ErrorCodes.ConvertAccountToFacebookFailed);
            owner.DeviceId = user.DeviceId;
            return new { id = owner.Id };
        }

        // The Facebook id moves from its account to this one.
        object OverrideFacebookToAccount(Request request)
        {
            var user = Me(request);
            string facebookId = request.Str("platformUserId", ErrorCodes.MissingPlatformUserId);
            var owner = _users.ByFacebook(facebookId);
            if (owner != null)
            {
                owner.FacebookId = null;
            }
            user.FacebookId = facebookId;
            return new { platformUserId = facebookId };
        }

        object SendMail(Request request)
        {
            var user = Me(request);
            string subject = request.Str("subject", ErrorCodes.MissingMailSubject);
            string body = request.Str("body", ErrorCodes.MissingMailBody);
            user.Mails.Add(subject + "\n" + body);
            Console.WriteLine("Mail from user {0}: {1}\n{2}", user.Id, subject, body);
            return new { mailCount = user.Mails.Count };
        }

        // A store purchase: the product's chi and spells are granted, one-time products recorded, RemoveAds turns ads off.
        object PurchasePackUnity(Request request)
        {
            var user = Me(request);
            request.Str("receiptData", ErrorCodes.MissingReceiptData);
            request.Str("paymentAmount", ErrorCodes.MissingPaymentAmount);
            request.Str("currencyCode", ErrorCodes.MissingCurrencyCode);
            ProductTypes type;
            if (!Enum.TryParse(request.Str("productType", ErrorCodes.MissingProductType), out type))
            {
                throw new ApiError(ErrorCodes.InvalidStoreProduct);
            }
            var product = GameConfig.StoreProducts.FirstOrDefault(p => p.Type == type) ?? throw new ApiError(ErrorCodes.InvalidStoreProduct);
            if (product.OneTimeOnly && user.BoughtProducts.Contains(type))
            {
                throw new ApiError(ErrorCodes.PaymentIneligibleProduct);
            }
            user.BoughtProducts.Add(type);
            user.TotalPaymentCount++;
            user.Chi += GameConfig.ChiOf(product);
            UserSpell spell;
            if (product.SpellAmount > 0 && user.Spells.TryGetValue((int)product.Spell, out spell))
            {
                spell.Amount += product.SpellAmount;
            }
            user.AdFree |= product.Type == ProductTypes.RemoveAds;
            return new { userCurrency = user.Currency() };
        }

        // productList: a JSON list of one-time product type names; the answer lists those not bought yet.
        object CheckProductsEligibility(Request request)
        {
            var user = Me(request);
            string list = request.Str("productList", ErrorCodes.MissingProductList).Replace("\\\"", "\"");
            try
            {
                var eligible = new List<object>();
                foreach (string name in JArray.Parse(list).Select(t => (string)t))
                {
                    ProductTypes type;
                    if (Enum.TryParse(name, out type) && !user.BoughtProducts.Contains(type))
                    {
                        eligible.Add(new { productType = (int)type });
                    }
                }
                return eligible;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                throw new ApiError(ErrorCodes.InvalidProductList);
            }
        }
    }
}
