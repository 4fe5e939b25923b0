/*
 * Wraps the gameplay calls the client makes to the server: skill and spell use, purchase and
 * upgrade, chi energy gain and spend, home base upgrade, the start and finish of levels, survival
 * runs and bonus levels, shield purchase, and claiming waiting rewards. Every method builds a
 * VelleLor POST to a ConnectionController URL with the caller's optional
 * OnRequestFinishedDelegate. It then adds string form fields and calls
 * SendRequest(GalmeRa.Critical), returning before any reply. Enum arguments are sent as their
 * integer values and booleans as "1" or "0", so the server must use the same numbering. Start and
 * Finish calls carry a caller-built spellList string unchanged.
 */
using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.Logic
{
    public static class LogicRequestHelper
    {
        public static void UseSkill(PlayerSkillTypes skillType, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.UseSkill), HTTPMethods.Post, actionToInvoke);

            // The enum is cast to its underlying int; e.g. a skill type with value 2 is sent as
            // "2". Reordering PlayerSkillTypes would change what the server receives.
            var skillId = (int)skillType;

            request.AddField("skillId", skillId.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// Unlike UseSkill, this method takes a raw skill id, so the caller does the enum-to-int
        /// conversion.
        /// </summary>
        public static void UpgradeSkill(int skillId, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.UpgradeSkill), HTTPMethods.Post, actionToInvoke);

            request.AddField("skillId", skillId.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// increaseAmount defaults to 1 and is always added, so leaving it out sends "1".
        /// </summary>
        public static void PurchaseSpell(PlayerSpellTypes spellType, int increaseAmount = 1, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.PurchaseSpell), HTTPMethods.Post, actionToInvoke);

            var spellId = (int) spellType;

            request.AddField("spellId", spellId.ToString());
            request.AddField("increaseAmount", increaseAmount.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        public static void UseSpell(PlayerSpellTypes spellType, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.UseSpell), HTTPMethods.Post, actionToInvoke);

            var spellId = (int)spellType;

            request.AddField("spellId", spellId.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        public static void UpgradeSpell(PlayerSpellTypes spellType, OnRequestFinishedDelegate actionToInvoke = null, bool isPurchasedUpgrade = false)
        {
            var request = new VelleLor(new Uri(ConnectionController.UpgradeSpell), HTTPMethods.Post, actionToInvoke);

            var spellId = (int)spellType;
            // Convert.ToInt32 maps true to 1 and false to 0, so the field is "1" or "0".
            var purchasedUpgrade = Convert.ToInt32(isPurchasedUpgrade);

            request.AddField("spellId", spellId.ToString());
            request.AddField("isPurchasedUpgrade", purchasedUpgrade.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// Posts to ConnectionController.AddChiEnergy, not the debug URL that
        /// DebugRequestHelper.AddChiEnergy uses, although both send increaseAmount.
        /// </summary>
        public static void AddChiEnergy(int chiAmount, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.AddChiEnergy), HTTPMethods.Post, actionToInvoke);

            request.AddField("increaseAmount", chiAmount.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// The amount goes in a field named decreaseAmount and is sent as given, with no sign or
        /// range check here.
        /// </summary>
        public static void UseChiEnergy(int chiAmount, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.UseChiEnergy), HTTPMethods.Post, actionToInvoke);

            request.AddField("decreaseAmount", chiAmount.ToString());

            request.SendRequest(GalmeRa.Critical);
        }

        public static void UpgradeHomeBase(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.UpgradeHomeBase), HTTPMethods.Post, actionToInvoke);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void StartLevel(int levelId, int episodeId, string spellList, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.StartLevel), HTTPMethods.Post, actionToInvoke);

            request.AddField("levelId", levelId.ToString());
            request.AddField("episodeId", episodeId.ToString());
            // spellList gets no validation here, so the caller must pass it in the format the
            // server parses.
            request.AddField("spellList", spellList);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void FinishLevel(LevelResults levelResult, int levelId, int episodeId, int extraChiEnergyReward, string spellList, int remainingHomeBaseHealth, int remainingShieldHealth = -1, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.FinishLevel), HTTPMethods.Post, actionToInvoke);

            // LevelResults is sent as its integer value, in the same way as the other enums in
            // this class.
            request.AddField("levelResult", ((int)levelResult).ToString());
            request.AddField("levelId", levelId.ToString());
            request.AddField("episodeId", episodeId.ToString());
            request.AddField("extraChiEnergyReward", extraChiEnergyReward.ToString());
            request.AddField("spellList", spellList);
            request.AddField("remainingHomeBaseHealth", remainingHomeBaseHealth.ToString());
            
            // -1 marks "no shield health". Any value from 0 up adds remainingShieldHealth, e.g. 0
            // is sent as "0", while the default -1 or any lower value leaves the field out
            // entirely.
            if (remainingShieldHealth > -1)
            {
                request.AddField("remainingShieldHealth", remainingShieldHealth.ToString());
            }

            request.SendRequest(GalmeRa.Critical);
        }

        public static void StartSurvival(int episodeId, string spellList, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.StartSurvival), HTTPMethods.Post, actionToInvoke);

            request.AddField("episodeId", episodeId.ToString());
            request.AddField("spellList", spellList);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void FinishSurvival(int survivalPoint, int lastReachedWave, int extraChiEnergyReward, string spellList, int remainingShieldHealth = -1, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.FinishSurvival), HTTPMethods.Post, actionToInvoke);

            request.AddField("survivalPoint", survivalPoint.ToString());
            request.AddField("spellList", spellList);
            // The lastReachedWave parameter goes out under the key reachedWave.
            request.AddField("reachedWave", lastReachedWave.ToString());
            request.AddField("extraChiEnergyReward", extraChiEnergyReward.ToString());
            // The same sentinel as in FinishLevel applies: any value below 0 leaves
            // remainingShieldHealth out of the form.
            if (remainingShieldHealth > -1)
            {
                request.AddField("remainingShieldHealth", remainingShieldHealth.ToString());
            }

            request.SendRequest(GalmeRa.Critical);
        }

        public static void StartBonusLevel(string spellList, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.StartBonusLevel), HTTPMethods.Post, actionToInvoke);

            request.AddField("spellList", spellList);

            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// FinisBonusLevel sends only spellList; no level id or result is part of this request.
        /// </summary>
        public static void FinisBonusLevel(string spellList, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.FinishBonusLevel), HTTPMethods.Post, actionToInvoke);

            request.AddField("spellList", spellList);

            request.SendRequest(GalmeRa.Critical);
        }

        public static void BuyShield(int episodeId, int shieldType,bool isVideoWatched =false, OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.BuyShield), HTTPMethods.Post, actionToInvoke);

            request.AddField("episodeId", episodeId.ToString());
            request.AddField("shieldType", shieldType.ToString());
            // isVideoWatched defaults to false, so leaving it out sends "0".
            request.AddField("isVideoWatched", isVideoWatched ? "1" : "0");

            request.SendRequest(GalmeRa.Critical);
        }

        public static void ClaimWaitingUserRewards(bool isVideoWatched,OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.ClaimWaitingUserRewards), HTTPMethods.Post, actionToInvoke);

            // Here isVideoWatched has no default, so every caller must choose between "1" and "0"
            // explicitly.
            request.AddField("isVideoWatched", isVideoWatched ? "1" : "0");

            request.SendRequest(GalmeRa.Critical);
        }
    }
}
