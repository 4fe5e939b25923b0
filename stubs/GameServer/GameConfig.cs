// Stand-in for PouSmash's game server: the client config (GeneralInfoDTO.clientConfigData), built by a few plain rules.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PouSmashLibrary.Data.Helpers.Enums;

namespace GameServer
{
    public static class GameConfig
    {
        public const int EpisodeCount = 3;
        public const int LevelsPerEpisode = 40;
        public const int LevelCount = EpisodeCount * LevelsPerEpisode;
        // The client's top levels (the spell names and the level-4 Hadouken of SpellItemView; TempConstants.MAX_SKILL_LEVEL, MAX_AURA_LEVEL).
        public const int MaxSpellLevel = 4;
        public const int MaxSkillLevel = 3;
        public const int MaxHomeBaseLevel = 7;
        public const int StarChiEnergyReward = 10;
        public const int SurvivalPointsPerChi = 10;
        public const double WatchVideoRewardMultiplier = 2;
        public const int FbLoginChiEnergyReward = 50;
        public const int GraceChiEnergyReward = 25;

        // Every spell the game implements (PlayerSpellTypes 1..7); the login answer lists them in this order.
        public static readonly PlayerSpellTypes[] Spells =
        {
            PlayerSpellTypes.HealPlayer, PlayerSpellTypes.Bomb, PlayerSpellTypes.WhirlWind, PlayerSpellTypes.IceFreeze,
            PlayerSpellTypes.BouncingDeath, PlayerSpellTypes.SlowTime, PlayerSpellTypes.Fireball
        };
        static readonly string[] SpellNames = { "HealPlayer", "Bomb", "WhirlWind", "IceFreeze", "BouncingDeath", "SlowTime", "Fireball" };

        // One skill per episode: TerraStrike (Sand), GreenDeath (Suicide), Stampede (Animals), under the names the game shows.
        public static readonly PlayerSkillTypes[] Skills = { PlayerSkillTypes.Sand, PlayerSkillTypes.Suicide, PlayerSkillTypes.Animals };
        static readonly string[] SkillNames = { "Sand Storm", "Green Death", "Animal Spirits" };

        public static readonly int[] DailyRewards = { 10, 15, 20, 25, 30, 40, 60 };
        public static readonly int[] ShieldTypes = { 1, 2, 3 };

        // The enemies of each episode: walkers (throwers among them), the civilian, the spawned ones, the boss and the mini-bosses.
        static readonly EnemyType[][] Walkers =
        {
            new[] { EnemyType.Obsadex, EnemyType.StoneThrowerObsadex, EnemyType.WendigoRunner, EnemyType.ArrowThrowerObsadex, EnemyType.BaykokRunner, EnemyType.WendigoShooter, EnemyType.FlyingHead, EnemyType.BaykokArcher, EnemyType.WhinTosser },
            new[] { EnemyType.Supay, EnemyType.Cadejo, EnemyType.HuayChivo, EnemyType.Miner, EnemyType.Mapinguari },
            new[] { EnemyType.YaramaYaWho, EnemyType.Balor, EnemyType.Croco, EnemyType.Mokoi, EnemyType.Yowie, EnemyType.Kangaroo }
        };
        static readonly EnemyType[] Civilians = { EnemyType.Civilian1, EnemyType.Civilian2, EnemyType.Civilian3 };
        static readonly EnemyType[] Bosses = { EnemyType.Ani, EnemyType.Jackuu, EnemyType.StoneBoss };
        static readonly EnemyType[][] Spawned =
        {
            new EnemyType[0],
            new[] { EnemyType.MapinguariSpawn },
            new[] { EnemyType.KangarooSpawn, EnemyType.MokoiSpawn }
        };
        static readonly EnemyType[][] MiniBosses =
        {
            new[] { EnemyType.WendigoRunnerMiniBoss, EnemyType.WendigoShooterMiniBoss, EnemyType.BaykokRunnerMiniBoss, EnemyType.BaykokArcherMiniBoss, EnemyType.FlyingHeadMiniBoss, EnemyType.WhintosserMiniBoss },
            new[] { EnemyType.SupayMiniBoss, EnemyType.CadejoMiniBoss, EnemyType.HuayChivoMiniBoss, EnemyType.MapinguariMiniBoss, EnemyType.MinerMiniBoss },
            new[] { EnemyType.YaramaYaWhoMiniBoss, EnemyType.BalorMiniBoss, EnemyType.CrocoMiniBoss, EnemyType.MokoiMiniBoss, EnemyType.YowieMiniBoss, EnemyType.KangarooMiniBoss }
        };

        public class Achievement
        {
            public string Id;
            public int Target;
            public int Reward;
            public JObject Dto;
        }

        // One achievement of every type the game reads (achievementType 1..8; kill types 1..3).
        public static readonly Achievement[] Achievements =
        {
            NewAchievement("kill_obsadex", AchievementTypes.Kill, 10, 20, new { killType = KillTypes.Enemy, enemyType = EnemyType.Obsadex, amount = 10 }),
            NewAchievement("kill_stones", AchievementTypes.Kill, 5, 20, new { killType = KillTypes.Weapon, enemyWeaponType = EnemyWeaponTypes.Stone, amount = 5 }),
            NewAchievement("kill_civilian", AchievementTypes.Kill, 1, 5, new { killType = KillTypes.Civilian, amount = 1 }),
            NewAchievement("pass_level_10", AchievementTypes.Progress, 1, 50, new { levelId = 10, levelResult = LevelResults.Succeeded, levelResultSubType = LevelResultSubTypes.Regular, levelSuccessSubType = LevelSuccessSubTypes.None, levelFinishType = LevelFinishTypes.None, isSurvivalOpened = false }),
            NewAchievement("spend_chi_500", AchievementTypes.SpendResource, 500, 50, new { resourceType = ResourceTypes.ChiEnergy, spellType = PlayerSpellTypes.None, skillType = PlayerSkillTypes.None, resourceAmount = 500 }),
            NewAchievement("survive_wave_5", AchievementTypes.Survival, 5, 30, new { waveNumber = 5, survivalTime = 0, killAmount = 0 }),
            NewAchievement("upgrade_bomb_3", AchievementTypes.Upgrade, 3, 30, new { upgradeObjectType = UpgradeObjectTypes.Spell, spellType = PlayerSpellTypes.Bomb, skillType = PlayerSkillTypes.None, amount = 3 }),
            NewAchievement("unlock_episode_2", AchievementTypes.Unlock, 1, 50, new { episodeType = 2, amount = 1 }),
            NewAchievement("combo_10", AchievementTypes.Consecutive, 10, 30, new { consecutiveType = ConsecutiveTypes.Combo, comboSubType = ComboSubTypes.Streak, amount = 10 }),
            NewAchievement("share_facebook", AchievementTypes.Social, 1, 20, new { socialPlatformType = SocialPlatformTypes.Facebook, interactionType = InteractionTypes.Share })
        };

        static Achievement NewAchievement(string id, AchievementTypes type, int target, int reward, object fields)
        {
            var dto = JObject.FromObject(new
            {
                achievementType = (int)type,
                achievementId = id,
                requiredAchievementId = "",
                achievementName = "Game_Achievement_Name_" + id,
                achievementDesc = "Game_Achievement_Desc_" + id,
                achievementIconIndex = (int)type,
                belongEpisode = 1,
                stableProgress = target,
                achievementPoint = reward,
                order = (int)type,
                reward = new { rewardType = (int)RewardTypes.ChiEnergy, amount = reward },
                gameCenterId = id,
                googlePlayGameServiceId = id
            });
            foreach (var field in JObject.FromObject(fields).Properties())
            {
                dto[field.Name] = field.Value;
            }
            return new Achievement { Id = id, Target = target, Reward = reward, Dto = dto };
        }

        public static IEnumerable<EnemyType> EpisodeEnemies(int episode)
        {
            int e = episode - 1;
            return Walkers[e].Concat(new[] { Civilians[e] }).Concat(Spawned[e]).Concat(new[] { Bosses[e] }).Concat(MiniBosses[e]);
        }

        public static int EpisodeOfLevel(int levelId)
        {
            return (levelId - 1) / LevelsPerEpisode + 1;
        }

        // Prices and stats, by level. Upgrading to level L costs the stats of level L.
        public static int SpellPurchaseCost(int level) { return 10 + 5 * (level - 1); }
        public static int SpellUpgradeCost(int level) { return 25 * level; }
        public static int SkillCost(int level) { return 40 * level; }
        public static int HomeBaseCost(int level) { return 60 * (level - 1); }
        public static int HomeBaseHealth(int level) { return 200 + 50 * level; }
        public static int ShieldCost(int episode, int shieldType) { return shieldType == 1 ? 0 : 30 * shieldType * episode; }
        public static int ShieldHealth(int shieldType) { return 100 * shieldType; }

        public static object Build(DateTime now)
        {
            return new
            {
                rateUsLaterAfterDays = 3,
                rateUsAfterSessions = 3,
                rateUsAfterWinInARow = 3,
                fbLoginChiEnergyReward = FbLoginChiEnergyReward,
                fbLoginMinLoginCount = 2,
                fbLoginPostponeDay = 2,
                graceChiEnergyReward = GraceChiEnergyReward,
                inviteChiEnergyReward = 25,
                unlockSurvivalRequiredLevel = 6,
                oldUnlockSurvivalRequiredLevel = 20,
                allowNotificationMinLevel = 3,
                allowNotificationAfterDays = 2,
                watchVideoRewardMultiplier = WatchVideoRewardMultiplier,
                watchVideoStoreReward = 20,
                openGraphShareRootUrl = "http://localhost/og",
                cinematicsRootUrl = "http://localhost:3000/cinematics",
                sendMailStatus = true,
                serverTime = now,
                enemies = Enumerable.Range(1, EpisodeCount).SelectMany(episode => EpisodeEnemies(episode).Select(type => Enemy(type, episode))).ToArray(),
                episodes = Enumerable.Range(1, EpisodeCount).Select(Episode).ToArray(),
                skills = Skills.Select((type, i) => new
                {
                    skillId = (int)type,
                    skillName = SkillNames[i],
                    skillDesc = SkillNames[i] + " strikes every enemy on the screen",
                    episodeToUse = i + 1,
                    stats = Enumerable.Range(1, MaxSkillLevel).Select(level => new { level, cost = SkillCost(level), cooldown = 20 - 2 * level }).ToArray()
                }).ToArray(),
                spells = Spells.Select((type, i) => new
                {
                    spellId = (int)type,
                    spellName = SpellNames[i],
                    spellDec = SpellNames[i] + " spell",
                    consecutiveUse = 1,
                    minEpisodeRequirement = 1,
                    stats = Enumerable.Range(1, MaxSpellLevel).Select(level => new
                    {
                        level,
                        purchaseCost = SpellPurchaseCost(level),
                        upgradeCost = SpellUpgradeCost(level),
                        effectModifier1 = 2 + level,
                        effectModifier2 = 50 * level
                    }).ToArray()
                }).ToArray(),
                dailyRewards = DailyRewards.Select((chi, i) => new { day = i + 1, chiEnergyReward = chi }).ToArray(),
                storeProducts = StoreProducts.Select(ProductDto).ToArray(),
                homeBase = new
                {
                    homeBaseName = "Aura",
                    homeBaseDesc = "The aura guarding Pou's base",
                    stats = Enumerable.Range(1, MaxHomeBaseLevel).Select(level => new { level, cost = HomeBaseCost(level), health = HomeBaseHealth(level) }).ToArray()
                },
                singlePurchaseAppearPlaces = new[]
                {
                    new { levelId = 17, productType = (int)ProductTypes.SpecialOffer1 },
                    new { levelId = 45, productType = (int)ProductTypes.SpecialOffer2 },
                    new { levelId = 85, productType = (int)ProductTypes.SpecialOffer3 }
                },
                episodeShields = Enumerable.Range(1, EpisodeCount).Select(episode => new
                {
                    episodeId = episode,
                    shields = ShieldTypes.Select(type => new { shieldType = type, cost = ShieldCost(episode, type), health = ShieldHealth(type) }).ToArray()
                }).ToArray(),
                singlePurchaseAppearInLevelStartAmount = 5,
                singlePurchaseAppearTotalStartAmount = 20,
                adRequirements = new { minLevelRequirement = 5, levelFrequency = 3, checkOfferFrequency = 5, rewardedVideoWatchFrequency = 10 },
                payAndContinue = Enumerable.Range(1, EpisodeCount).Select(episode => new
                {
                    episodeId = episode,
                    costs = Enumerable.Range(1, 3).Select(dead => new { cost = 10 * dead * episode }).ToArray()
                }).ToArray(),
                rewardedVideoAmounts = Enumerable.Range(1, EpisodeCount).Select(episode => new { episodeId = episode, amount = 10 * episode }).ToArray(),
                achievements = Achievements.Select(a => a.Dto).ToArray()
            };
        }

        static object Enemy(EnemyType type, int episode)
        {
            int id = (int)type;
            bool miniBoss = id > 100;
            bool boss = Bosses.Contains(type);
            bool civilian = Civilians.Contains(type);
            int walker = Array.IndexOf(Walkers[episode - 1], type);
            return new
            {
                id,
                name = type.ToString(),
                health = miniBoss ? 300 : boss ? 1000 : 100,
                movementSpeed = civilian ? 0.8 : 1.0 + 0.1 * (Math.Max(walker, 0) % 4),
                chiAmount = civilian ? 0 : miniBoss ? 15 : 3 + Math.Max(walker, 0) / 3,
                hitPower = civilian ? 0 : miniBoss ? 80 : boss ? 60 : 40,
                throwablePower = civilian ? 0 : 20,
                isCivilian = civilian,
                isBoss = boss,
                                difficulty = civilian ? 1 : miniBoss ? 7 : boss ? 10 : Math.Min(1 + walker, 6),
                displayOrder = id,
                // A boss attacks in each wave of its level with the wave's attack type (1..3), whose properties follow.
                waveAttacks = boss
                    ? Enumerable.Range(1, 3).Select(wave => new { waveNo = wave, attackType = wave, minPowerUpTime = 4f, maxPowerUpTime = 8f }).ToArray()
                    : null,
                attackProperties = boss
                    ? Enumerable.Range(1, 3).Select(attack => new { attackType = attack, chargeTime = 6f - attack, hitMultiplier = 0.5f + 0.5f * attack, interruptCount = 2 + attack }).ToArray()
                    : null
            };
        }

        static object Episode(int episode)
        {
            return new
            {
                episodeId = episode,
                episodeName = "Episode" + episode,
                episodeEnemies = EpisodeEnemies(episode).Select(type => (int)type).ToArray(),
                levels = Enumerable.Range((episode - 1) * LevelsPerEpisode + 1, LevelsPerEpisode).Select(Level).ToArray(),
                // A bonus level is fought against the next episode's enemies (the game loads them from episode + 1).
                bonusLevel = new
                {
                    waves = Waves(Math.Min(episode + 1, EpisodeCount), 10, 50 + episode),
                    coefficients = Coefficients(Math.Min(episode + 1, EpisodeCount))
                }
            };
        }

        static object Level(int levelId)
        {
            int episode = EpisodeOfLevel(levelId);
            int inEpisode = (levelId - 1) % LevelsPerEpisode + 1;
            return new
            {
                id = levelId,
                name = "Level " + levelId,
                desc = inEpisode == LevelsPerEpisode ? "Boss level" : "Episode " + episode + ", level " + inEpisode,
                waves = Waves(episode, inEpisode, levelId),
                coefficients = Coefficients(episode)
            };
        }

        // Three waves of 3, 4 and 5 enemies. Level k of an episode brings in its enemy types by turns (2 at first, one
        // more every 5 levels); a civilian walks in wave 2 from level 3 on; wave 3 of every 10th level has a mini-boss
        // (the episode's last four in turn), walking straight down as SurvivalManager places mini-bosses.
        static object[] Waves(int episode, int inEpisode, int seed)
        {
            var walkers = Walkers[episode - 1];
            int kinds = Math.Min(2 + inEpisode / 5, walkers.Length);
            var waves = new List<object>();
            for (int wave = 1; wave <= 3; wave++)
            {
                var enemies = new List<object>();
                for (int i = 0; i < wave + 2; i++)
                {
                    var type = walkers[(seed + wave + i) % kinds];
                    bool miniBoss = wave == 3 && i == wave + 1 && inEpisode % 10 == 9;
                    if (miniBoss)
                    {
                        type = MiniBosses[episode - 1][MiniBosses[episode - 1].Length - 4 + inEpisode / 10];
                    }
                    // WaveManager times a wave's enemies ('ca', seconds) on the wall clock, which runs far slower
                    // than the simulated game clock: close spacing keeps them coming in game time.
                    enemies.Add(Spawn(type, miniBoss ? 0 : i % 3, (seed + 2 * i + wave) % 5 + 1, 0.2 * i));
                }
                if (wave == 2 && inEpisode >= 3)
                {
                    enemies.Add(Spawn(Civilians[episode - 1], 0, (seed + 3) % 5 + 1, 0.3));
                }
                // The first boss fight (the tutorial's UnlockSkill and BossFight steps): Ani comes with wave 2 of level 10
                // and attacks from the next wave on (a boss starts its attacks as a wave starts).
                if (wave == 2 && episode == 1 && inEpisode == 10)
                {
                    enemies.Insert(0, Spawn(Bosses[0], 0, 3, 0));
                }
                waves.Add(new { wid = wave, waveEnemies = enemies });
            }
            return waves.ToArray();
        }

        static object Spawn(EnemyType type, int direction, int spawnPoint, double createAfter)
        {
            return new { eid = (int)type, dir = direction, sp = spawnPoint, ca = createAfter };
        }

        static object[] Coefficients(int episode)
        {
            return EpisodeEnemies(episode).Select(type => (object)new { eid = (int)type, mf = 1.0 }).ToArray();
        }

        public class Product
        {
            public ProductTypes Type;
            public int Energy;
            public int BonusEnergyPercent;
            public bool OneTimeOnly;
            public int HoursToExpire;
            public PlayerSpellTypes Spell;
            public int SpellAmount;
        }

        // The store: chi packs, a spell pack, the spell-upgrade pack, special and starter offers, and ad removal.
        public static readonly Product[] StoreProducts =
        {
            new Product { Type = ProductTypes.Pack1, Energy = 100 },
            new Product { Type = ProductTypes.Pack2, Energy = 250, BonusEnergyPercent = 10 },
            new Product { Type = ProductTypes.Pack3, Energy = 600, BonusEnergyPercent = 20 },
            new Product { Type = ProductTypes.Pack4, Energy = 1300, BonusEnergyPercent = 30 },
            new Product { Type = ProductTypes.Pack5, Energy = 3000, BonusEnergyPercent = 40 },
            new Product { Type = ProductTypes.SpellPurchasePack1, Spell = PlayerSpellTypes.Bomb, SpellAmount = 3 },
            new Product { Type = ProductTypes.SpellUpgradePack1 },
            new Product { Type = ProductTypes.SpecialOffer1, Energy = 500, BonusEnergyPercent = 50, OneTimeOnly = true, HoursToExpire = 48, Spell = PlayerSpellTypes.IceFreeze, SpellAmount = 2 },
            new Product { Type = ProductTypes.SpecialOffer2, Energy = 800, BonusEnergyPercent = 50, OneTimeOnly = true, HoursToExpire = 48, Spell = PlayerSpellTypes.Fireball, SpellAmount = 2 },
            new Product { Type = ProductTypes.SpecialOffer3, Energy = 1200, BonusEnergyPercent = 50, OneTimeOnly = true, HoursToExpire = 48, Spell = PlayerSpellTypes.SlowTime, SpellAmount = 2 },
            new Product { Type = ProductTypes.StarterOffer1, Energy = 300, BonusEnergyPercent = 60, OneTimeOnly = true, HoursToExpire = 24, Spell = PlayerSpellTypes.Bomb, SpellAmount = 5 },
            new Product { Type = ProductTypes.RemoveAds, OneTimeOnly = true }
        };

        // The chi a product gives: its energy and the bonus on top (StoreProductDTO.GetChiAmount).
        public static int ChiOf(Product product)
        {
            return product.Energy + product.Energy * product.BonusEnergyPercent / 100;
        }

        static object ProductDto(Product product)
        {
            string id = "com.raldadex.pousmash.product" + (int)product.Type;
            return new
            {
                productType = (int)product.Type,
                productIdGoogle = id,
                productIdApple = id,
                energyAmount = product.Energy,
                bonusEnergyPercent = product.BonusEnergyPercent,
                oneTimeOnly = product.OneTimeOnly,
                hoursToExpire = product.HoursToExpire,
                spells = product.SpellAmount > 0 ? new[] { new { spellId = (int)product.Spell, amount = product.SpellAmount } } : new object[0]
            };
        }
    }
}
