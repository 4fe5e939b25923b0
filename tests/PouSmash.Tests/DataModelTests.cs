using System.Reflection;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.UserDatas;
using LitJson;
using PouSmashLibrary.Data;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    public class DataModelTests
    {
        // The answer of /common/getClientConfig, in the server's shape (one episode, cut short)
        private const string ConfigAnswer = @"{""clientConfigData"":{
 ""rateUsLaterAfterDays"":3,""rateUsAfterSessions"":5,""rateUsAfterWinInARow"":3,""fbLoginChiEnergyReward"":50,""graceChiEnergyReward"":20,
 ""unlockSurvivalRequiredLevel"":20,""watchVideoRewardMultiplier"":2.0,""watchVideoStoreReward"":15,""sendMailStatus"":true,
 ""openGraphShareRootUrl"":""http://localhost:3000/og"",""cinematicsRootUrl"":""http://localhost:3000/cinematics"",""serverTime"":""2026-12-11T07:00:00Z"",
 ""enemies"":[{""id"":1,""health"":1,""movementSpeed"":1.5,""chiAmount"":5,""hitPower"":10,""throwablePower"":0,""isCivilian"":false,""isBoss"":false,""difficulty"":1,""displayOrder"":1,""waveAttacks"":[],""attackProperties"":[]},
   {""id"":5,""health"":30,""movementSpeed"":0.5,""chiAmount"":100,""hitPower"":20,""throwablePower"":0,""isCivilian"":false,""isBoss"":true,""difficulty"":10,""displayOrder"":2,
    ""waveAttacks"":[{""waveNo"":1,""attackType"":1,""minPowerUpTime"":3,""maxPowerUpTime"":5}],""attackProperties"":[{""attackType"":1,""chargeTime"":2.5,""hitMultiplier"":1.5,""interruptCount"":3}]}],
 ""episodes"":[{""episodeId"":1,""episodeEnemies"":[1,5],
   ""levels"":[{""id"":1,""name"":""1"",""desc"":"""",""waves"":[{""wid"":1,""waveEnemies"":[{""eid"":1,""dir"":0,""sp"":2,""ca"":0.5}]}],""coefficients"":[{""eid"":1,""mf"":1.2}]},
              {""id"":40,""name"":""40"",""desc"":"""",""waves"":[{""wid"":1,""waveEnemies"":[{""eid"":5,""dir"":0,""sp"":2,""ca"":0}]}],""coefficients"":[]}],
   ""bonusLevel"":{""waves"":[{""wid"":1,""waveEnemies"":[{""eid"":1,""dir"":0,""sp"":1,""ca"":0}]}],""coefficients"":[]}}],
 ""skills"":[{""skillId"":1,""skillName"":""Terra Strike"",""skillDesc"":"""",""episodeToUse"":1,""stats"":[{""level"":1,""cost"":0,""cooldown"":30},{""level"":2,""cost"":500,""cooldown"":25}]}],
 ""spells"":[{""spellId"":1,""spellName"":""Heal"",""spellDec"":"""",""consecutiveUse"":1,""minEpisodeRequirement"":1,
   ""stats"":[{""level"":1,""purchaseCost"":50,""upgradeCost"":0,""effectModifier1"":20,""effectModifier2"":1},{""level"":2,""purchaseCost"":60,""upgradeCost"":300,""effectModifier1"":30,""effectModifier2"":1}]}],
 ""dailyRewards"":[{""day"":1,""chiEnergyReward"":10},{""day"":2,""chiEnergyReward"":20}],
 ""storeProducts"":[{""productType"":1,""productIdGoogle"":""pack1"",""energyAmount"":100,""bonusEnergyPercent"":10,""hoursToExpire"":0,""oneTimeOnly"":false,""spells"":[{""spellId"":1,""amount"":2}]}],
 ""homeBase"":{""homeBaseName"":""Aura"",""homeBaseDesc"":"""",""stats"":[{""level"":1,""health"":100,""cost"":0},{""level"":2,""health"":150,""cost"":400}]},
 ""singlePurchaseAppearPlaces"":[{""levelId"":17,""productType"":41}],
 ""episodeShields"":[{""episodeId"":1,""shields"":[{""shieldType"":1,""cost"":100,""health"":50},{""shieldType"":3,""cost"":400,""health"":200}]}],
 ""adRequirements"":{""minLevelRequirement"":5,""levelFrequency"":3,""checkOfferFrequency"":2},
 ""payAndContinue"":[{""episodeId"":1,""costs"":[{""cost"":50},{""cost"":100}]}],
 ""rewardedVideoAmounts"":[{""episodeId"":1,""amount"":10}],
 ""achievements"":[{""achievementType"":1,""killType"":1,""achievementId"":""a1"",""belongEpisode"":1,""amount"":10,""enemyType"":1,""reward"":{""rewardType"":1,""amount"":20}}]
}}";

        // The answer of /account/loginUser, in the server's shape
        private const string LoginAnswer = @"{""userId"":""u1"",""userName"":""Guest"",""lastLoginDate"":""2026-12-11T07:00:00Z"",
 ""loginDayCount"":1,""consecutiveLoginCount"":2,""totalLoginCount"":2,""lastDailyRewardClaimDate"":""2026-12-10T07:00:00Z"",
 ""userCurrency"":{""chiEnergy"":250},
 ""userProgress"":{""lastPlayedLevelId"":1,""lastPlayedEpisodeId"":1,""maxAchievedLevelId"":3,""maxAchievedTutorialStep"":2,
   ""achievementsProgress"":[{""achievementId"":""a1"",""achievementProgress"":4}],""levelStarCounts"":[{""levelId"":1,""levelStarCount"":3}],
   ""survivalProgress"":[{""episodeId"":1,""maxReachedWave"":4,""highScore"":1200,""lastPlayedTime"":""2026-12-10T07:00:00Z""}]},
 ""userSpells"":[{""spellId"":1,""amount"":3,""level"":1,""lastUsedTime"":""2026-12-10T07:00:00Z"",""totalUsageAmount"":0,""levelUsageAmount"":0},
                {""spellId"":2,""amount"":0,""level"":2,""lastUsedTime"":""2026-12-10T07:00:00Z"",""totalUsageAmount"":0,""levelUsageAmount"":0}],
 ""userSkills"":[{""skillId"":1,""level"":1,""lastUsedTime"":""2026-12-10T07:00:00Z"",""usageAmount"":0}],
 ""userHomeBase"":{""level"":1},
 ""userShields"":[{""episodeId"":1,""shield"":{""shieldType"":3,""remainingHealth"":120}}]}";

        public DataModelTests()
        {
            Engine.Reset();
        }

        [Fact]
        public void TheConfigAnswerFillsTheGamesDictionaries()
        {
            var pouSmash = new GameObject("PouSmash").AddComponent<Assets.Scripts.PouSmash>();
            // what OnGetClientConfigDataRequestFinished does before DeserializeDatas
            pouSmash.Config = JsonMapper.ToObject<GeneralInfoDto<Config>>(ConfigAnswer).clientConfigData;
            typeof(Assets.Scripts.PouSmash).GetField("_configJsonData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pouSmash, ConfigAnswer);

            pouSmash.GetEnemies();
            pouSmash.GetLevels();
            pouSmash.GetEpisodes();
            pouSmash.GetSkills();
            pouSmash.GetSpells();
            pouSmash.GetHomeBaseData();
            pouSmash.GetEpisodeShields();
            pouSmash.GetDailyRewards();
            pouSmash.GetStoreProducts();
            pouSmash.GetAchievements();
            pouSmash.GetPayAndContinueAmounts();
            pouSmash.GetRewardedVideoAmounts();
            pouSmash.GetSinglePurchaseAppearPlaces();
            pouSmash.GetEpisodeLevelWaves(40);

            Assert.True(pouSmash.Enemies[EnemyType.Ani].IsBoss);
            Assert.Equal(1.5f, pouSmash.Enemies[EnemyType.Ani].AttackProperties[1].HitMultiplier);
            Assert.Equal(5f, pouSmash.Enemies[EnemyType.Ani].WaveAttackData[1].MaxPowerUpTime);
            Assert.Equal(2, pouSmash.Episodes[EpisodeTypes.Terra].episodeEnemies.Count);
            Assert.Equal(1.2, pouSmash.Levels[1].coefficients[0].mf);
            Assert.Equal((int)EnemyType.Ani, pouSmash.LevelWaves[40][1].waveEnemies[0].eid);
            Assert.Single(pouSmash.BonusLevels[1].waves);
            Assert.Equal(500, pouSmash.Skills[PlayerSkillTypes.Sand].SkillStats[2].cost);
            Assert.Equal(300, pouSmash.Spells[PlayerSpellTypes.HealPlayer].SpellStats[2].upgradeCost);
            Assert.Equal(150, pouSmash.HomeBase.Stats[2].health);
            Assert.Equal(200, pouSmash.EpisodeShields[1].EpisodeShieldsDictionary[3].Stat.Health);
            Assert.Equal(20, pouSmash.DailyRewards[1].chiEnergyReward);
            Assert.Equal(110, pouSmash.StoreProducts[0].GetChiAmount());
            Assert.Equal(20, Assert.IsType<EnemyKillAchievement>(Assert.Single(pouSmash.Achievements)).Reward.Amount);
            Assert.Equal(100, pouSmash.PayAndContinueAmounts[EpisodeTypes.Terra][1].cost);
            Assert.Equal(10, pouSmash.RewardedVideoAmounts[EpisodeTypes.Terra]);
            Assert.Equal(ProductTypes.WitchBlurin, pouSmash.SinglePurchaseAppearPlaces[0].productType);
        }

        [Fact]
        public void TheLoginAnswerFillsTheUserData()
        {
            // what PouSmash.LoginRequestSuccessful does with the answer
            UserDataDTO user = JsonMapper.ToObject<UserDataDTO>(new JsonReader(LoginAnswer));
            JsonData jsonData = JsonMapper.ToObject(LoginAnswer);
            user.DeserializeUserSpellsandSkills(jsonData["userSkills"], jsonData["userSpells"]);
            var userData = new UserData(user);

            Assert.Equal("u1", userData.UserId);
            Assert.Equal(250, userData.UserCurrency.chiEnergy);
            Assert.Equal(2, userData.UserSpells.Count);
            Assert.Equal(3, userData.UserSpells[PlayerSpellTypes.HealPlayer].amount);
            Assert.Equal(2, userData.UserSpells[PlayerSpellTypes.Bomb].level);
            Assert.Equal(1, userData.UserSkills[PlayerSkillTypes.Sand].level);
            Assert.Equal(120, userData.UserShields[1].Shield.RemainingHealth);
            Assert.Equal(3, userData.UserProgress.LevelStarCounts[1].LevelStarCount);
            Assert.Equal(1200, userData.UserProgress.SurvivalProgress[1].HighScore);
            Assert.Equal(4, userData.UserProgress.AchievementsProgress["a1"].AchievementProgress);
            Assert.Equal(1, userData.UserHomeBase.level);
        }
    }
}
