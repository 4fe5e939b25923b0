/*
 * Overrides the game-event hooks of AbstractAnalytics, covering sign-in, levels, survival runs,
 * spells, skills, chi changes, ads, purchases, popups, kills and push-notification state. Start
 * calls InitializeAnalytics, and a successful authentication passes the user id to SetUserId. Both
 * of those methods have empty bodies, as do all the other handlers, so the shown code records
 * nothing. The guard clauses show which cases each handler lets through: failed results are
 * dropped, ads must be successful rewarded videos, and popups must be one of five content types.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using ChartboostSDK;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Analytics
{
    public class GoogleAnalyticsController : AbstractAnalytics
    {
        /// <summary>
        /// Setup goes through the virtual InitializeAnalytics, so an override of that method is
        /// what runs when Start fires.
        /// </summary>
        protected override void Start()
        {
            this.InitializeAnalytics();
        }

        public override void InitializeAnalytics()
        {
        }

        /// <summary>
        /// Only AuthenticationCompleted calls this method, so a successful registration never sets
        /// the user id here.
        /// </summary>
        private void SetUserId(string userId)
        {
        }

        protected override void RegistrationCompleted(bool isSuccessful, string userId)
        {
            // A failed registration returns here, and a successful one falls through to the end
            // without passing userId anywhere.
            if (!isSuccessful)
                return;
        }
        
        protected override void AuthenticationCompleted(bool isSuccessful, string userId)
        {
            // A failed sign-in returns before SetUserId, so no id is passed on for it.
            if (!isSuccessful)
                return;

            SetUserId(userId);
        }
        
        protected override void ConvertAccountToFacebookCompleted(bool isSuccessful, bool alreadyHaveFBAccount, string platformUserId)
        {
            if (!isSuccessful)
                return;
        }

        protected override void TutorialStepChanged(TutorialSteps currentTutorialStep)
        {
        }

        protected override void LevelStarted(EpisodeTypes episodeType, int levelId)
        {

        }

        protected override void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, 
            int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
        }

        protected override void SurvivalStarted(EpisodeTypes episodeType)
        {
        }

        protected override void SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
        {
        }

        protected override void SpellUsed(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel, int currentLevelId)
        {
            if (!isSuccessful)
                return;
        }

        protected override void PurchaseSpellStarted(PlayerSpellTypes spellType)
        {
        }

        protected override void PurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount)
        {
        }

        protected override void UpgradeSpellStarted(PlayerSpellTypes spellType, int upgradeLevel)
        {
        }

        protected override void UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel)
        {
        }

        protected override void SkillUsed(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId)
        {
        }

        protected override void SkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel)
        {
        }

        protected override void SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
        {
        }

        protected override void ChiEnergyChanged(ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
        {
        }

        protected override void AdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            // Continues only when both conditions hold. For example, a rewarded video with
            // isSuccessful false returns here, and so does any other ad type, even a successful
            // one.
            if (adType != AdTypes.RewardedVideo || !isSuccessful)
                return;

        }

        protected override void ChartboostErrorOccured(AdTypes adType, CBImpressionError error)
        {
        }

        protected override void UnityErrorOccured(AdTypes adType)
        {
        }

        protected override void PurchaseItemStarted(ProductTypes productType, string productId, string currency, decimal amount)
        {
        }

        protected override void PurchaseItemSuccessful(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
        }

        protected override void PurchaseItemFailed(string productId)
        {
        }

        protected override void PopupOpened(ContentType contentType)
        {
            // Only the chi deficit popup, settings popup, chi store, spell shop and skill tree get
            // past this check; every other content type returns at once.
            if (contentType != ContentType.ChiDeficitPopup && contentType != ContentType.SettingsPopup &&
                contentType != ContentType.ChiStore && contentType != ContentType.SpellShop && contentType != ContentType.SkillTree)
                return;
        }

        protected override void CreatureKilled(StandardEnemyBehaviour enemyBehaviour, HitTypes hitType)
        {
        }
        
        
        /// <summary>
        /// Push-notification subscription changes and permission changes arrive through these two
        /// observer overrides, and neither one acts on its state-change argument.
        /// </summary>
        protected override void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChange)
        {
        }

        protected override void OneSignal_permissionObserver(OSPermissionStateChanges stateChange)
        {
        }
    }
}
