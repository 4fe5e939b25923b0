/*
 * Serves as the base for analytics back ends: a component that listens to game, tutorial, level,
 * spell, skill, chi, ad, purchase, push-notification and popup events while it is enabled, and
 * routes each one to an abstract handler that a subclass implements. Subscription happens in
 * OnEnable through RegisterEvents and is undone in OnDisable through UnregisterEvents, so handlers
 * run only while the component is enabled. The shared PouSmash singleton supplies several of the
 * event sources as well as the user data read by the chi budget helper, which keeps the last
 * bucket it computed so callers can tell whether a player's bracket changed.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Skills;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation;
using Assets.Scripts.Tutorial;
using ChartboostSDK;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    public abstract class AbstractAnalytics : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// Read on every access, so PouSmash.Instance must exist whenever events are registered or
        /// the chi budget is computed.
        /// </summary>
        protected PouSmash PouSmash => PouSmash.Instance;
        #endregion

        #region Fields
        /// <summary>
        /// Holds the last bucket returned by GetUserChiBudgetProperty; it starts empty, which
        /// matches none of the bucket labels, so the first call reports a change.
        /// </summary>
        private string _lastChiBudget = string.Empty;
        #endregion

        #region Mono Methods
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {

        }

        /// <summary>
        /// Each enable subscribes once and each disable unsubscribes, so toggling the component
        /// does not stack handlers; a subclass override of either method must call base to keep
        /// this pairing.
        /// </summary>
        protected virtual void OnEnable()
        {
            RegisterEvents();
        }

        protected virtual void OnDisable()
        {
            UnregisterEvents();
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Buckets the user's chi energy and returns true only when the bucket matches the one from
        /// the previous call on this instance; for example, 999 gives NORMAL, then 1000 gives RICH
        /// and returns false, and a following call at 1200 gives RICH again and returns true.
        /// </summary>
        protected bool GetUserChiBudgetProperty(out string chiBudget)
        {
            // Each test is a strict less-than, so a boundary value belongs to the higher bucket:
            // 250 is NORMAL, and 25000 or more is XXX RICH.
            chiBudget = PouSmash.UserData.UserCurrency.chiEnergy < 250 ?
                "BROKE" : // < 250
                PouSmash.UserData.UserCurrency.chiEnergy < 1000 ?
                    "NORMAL" : // 250 - 1000
                    PouSmash.UserData.UserCurrency.chiEnergy < 5000 ?
                        "RICH" : // 1000 - 5000
                        PouSmash.UserData.UserCurrency.chiEnergy < 10000 ?
                            "X RICH" : // 5000 - 10000
                            PouSmash.UserData.UserCurrency.chiEnergy < 25000 ?
                                "XX RICH" : // 10000 - 25000
                                "XXX RICH"; // >= 25000
            bool isSameBudget = _lastChiBudget.Equals(chiBudget);
            // Stored after the comparison, so the next call compares against this result.
            _lastChiBudget = chiBudget;
            return isSameBudget;
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Static sources such as LevelController keep a reference to this instance until
        /// UnregisterEvents runs, and the nested PouSmash controllers dereferenced below must be
        /// non-null when this is called.
        /// </summary>
        protected virtual void RegisterEvents()
        {
            PouSmash.RegistrationCompleted += RegistrationCompleted;
            PouSmash.AuthenticationCompleted += AuthenticationCompleted;
            PouSmash.ConvertAccountToFacebookCompleted += ConvertAccountToFacebookCompleted;
            TutorialManager.TutorialStepChanged += TutorialStepChanged;
            LevelController.LevelStarted += LevelStarted;
            LevelController.LevelCompleted += LevelCompleted;
            LevelController.SurvivalStarted += SurvivalStarted;
            LevelController.SurvivalCompleted += SurvivalCompleted;
            SpellItem.SpellIsUsedEvent += SpellUsed;
            SpellScreenView.PurchaseSpellStarted += PurchaseSpellStarted;
            SpellScreenView.PurchaseSpellCompleted += PurchaseSpellCompleted;
            SpellScreenView.UpgradeSpellStarted += UpgradeSpellStarted;
            SpellScreenView.UpgradeSpellCompleted += UpgradeSpellCompleted;
            GamePanelView.CreatureKilled += CreatureKilled;
            SkillItem.SkillUsedEvent += SkillUsed;
            SkillUpgradeItem.SkillUpgradeStarted += SkillUpgradeStarted;
            SkillUpgradeItem.SkillUpgradeCompleted += SkillUpgradeCompleted;
            ChiEnergyController.ChiEnergyChanged += ChiEnergyChanged;
            PouSmash.GalriTroController.AdFinished += AdFinished;
            PouSmash.GalriTroController.ChartBoostController.ChartboostErrorOccured += ChartboostErrorOccured;
            PouSmash.GalriTroController.UnityAdsController.UnityErrorOccured += UnityErrorOccured;
            PouSmash.PurchaseController.PurchaseItemStarted += PurchaseItemStarted;
            PouSmash.PurchaseController.PurchaseItemSuccessful += PurchaseItemSuccessful;
            PouSmash.PurchaseController.PurchaseItemFailed += PurchaseItemFailed;
            // OneSignal exposes static observer events, which are added and removed here just like
            // the game's own events.
            OneSignal.subscriptionObserver += OneSignal_subscriptionObserver;
            OneSignal.permissionObserver += OneSignal_permissionObserver;
            // Unlike UnregisterEvents, nothing checks Nav.Popup here, so it must exist when the
            // component is enabled.
            Nav.Popup.Opened += PopupOpened;
        }

        /// <summary>
        /// Must remove exactly what RegisterEvents added; a subclass that adds subscriptions in one
        /// override should remove them in the other.
        /// </summary>
        protected virtual void UnregisterEvents()
        {
            PouSmash.RegistrationCompleted -= RegistrationCompleted;
            PouSmash.AuthenticationCompleted -= AuthenticationCompleted;
            PouSmash.ConvertAccountToFacebookCompleted -= ConvertAccountToFacebookCompleted;
            TutorialManager.TutorialStepChanged -= TutorialStepChanged;
            LevelController.LevelStarted -= LevelStarted;
            LevelController.LevelCompleted -= LevelCompleted;
            LevelController.SurvivalStarted -= SurvivalStarted;
            LevelController.SurvivalCompleted -= SurvivalCompleted;
            SpellItem.SpellIsUsedEvent -= SpellUsed;
            SpellScreenView.PurchaseSpellStarted -= PurchaseSpellStarted;
            SpellScreenView.PurchaseSpellCompleted -= PurchaseSpellCompleted;
            SpellScreenView.UpgradeSpellStarted -= UpgradeSpellStarted;
            SpellScreenView.UpgradeSpellCompleted -= UpgradeSpellCompleted;
            GamePanelView.CreatureKilled -= CreatureKilled;
            SkillItem.SkillUsedEvent -= SkillUsed;
            SkillUpgradeItem.SkillUpgradeStarted -= SkillUpgradeStarted;
            SkillUpgradeItem.SkillUpgradeCompleted -= SkillUpgradeCompleted;
            ChiEnergyController.ChiEnergyChanged -= ChiEnergyChanged;
            PouSmash.GalriTroController.AdFinished -= AdFinished;
            PouSmash.GalriTroController.ChartBoostController.ChartboostErrorOccured -= ChartboostErrorOccured;
            PouSmash.GalriTroController.UnityAdsController.UnityErrorOccured -= UnityErrorOccured;
            PouSmash.PurchaseController.PurchaseItemStarted -= PurchaseItemStarted;
            PouSmash.PurchaseController.PurchaseItemSuccessful -= PurchaseItemSuccessful;
            PouSmash.PurchaseController.PurchaseItemFailed -= PurchaseItemFailed;
            OneSignal.subscriptionObserver -= OneSignal_subscriptionObserver;
            OneSignal.permissionObserver -= OneSignal_permissionObserver;
            // The popup is tested before use, so teardown skips this removal when the popup is not
            // available.
            if (Nav.Popup)
                Nav.Popup.Opened -= PopupOpened;
        }

        /// <summary>
        /// Nothing in this base class calls it, and Awake and Start are empty virtual hooks.
        /// </summary>
        public abstract void InitializeAnalytics();
        /// <summary>
        /// Every handler below is attached in RegisterEvents, so its parameter list must match the
        /// delegate of its event; changing one side without the other fails to compile.
        /// </summary>
        protected abstract void RegistrationCompleted(bool isSuccessful, string userId);
        protected abstract void AuthenticationCompleted(bool isSuccessful, string userId);
        protected abstract void ConvertAccountToFacebookCompleted(bool isSuccessful, bool alreadyHaveFBAccount, string platformUserId);
        protected abstract void TutorialStepChanged(TutorialSteps currentTutorialStep);
        protected abstract void LevelStarted(EpisodeTypes episodeType, int levelId);
        protected abstract void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed);
        protected abstract void SurvivalStarted(EpisodeTypes episodeType);
        protected abstract void SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo);
        protected abstract void SpellUsed(bool isSuccessful, PlayerSpellTypes spellType, int currentLevel, int currentLevelId);
        protected abstract void PurchaseSpellStarted(PlayerSpellTypes spellType);
        protected abstract void PurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount);
        protected abstract void UpgradeSpellStarted(PlayerSpellTypes spellType, int upgradeLevel);
        protected abstract void UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel);
        protected abstract void SkillUsed(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId);
        protected abstract void SkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel);
        protected abstract void SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel);
        protected abstract void ChiEnergyChanged(ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount);
        /// <summary>
        /// Raised by the ad controller on PouSmash, separately from the two provider-specific error
        /// events that follow.
        /// </summary>
        protected abstract void AdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType);
        protected abstract void ChartboostErrorOccured(AdTypes adType, CBImpressionError error);
        protected abstract void UnityErrorOccured(AdTypes adType);
        protected abstract void PurchaseItemStarted(ProductTypes productType, string productId, string currency, decimal amount);
        /// <summary>
        /// Only the success event carries transaction data; a failure delivers the product id
        /// alone.
        /// </summary>
        protected abstract void PurchaseItemSuccessful(string productId, string transactionId, string receipt, string currency, decimal amount);
        protected abstract void PurchaseItemFailed(string productId);
        protected abstract void PopupOpened(ContentType contentType);
        protected abstract void CreatureKilled(StandardEnemyBehaviour enemyBehaviour, HitTypes hitType);
        /// <summary>
        /// Both OneSignal handlers are attached to static observers, so they fire for this instance
        /// only while it is enabled.
        /// </summary>
        protected abstract void OneSignal_subscriptionObserver(OSSubscriptionStateChanges statechanges);
        protected abstract void OneSignal_permissionObserver(OSPermissionStateChanges statechanges);
        #endregion

    }
}
