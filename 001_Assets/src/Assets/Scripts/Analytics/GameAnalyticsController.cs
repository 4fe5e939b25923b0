/*
 * Feeds the AbstractAnalytics hooks into the GameAnalytics SDK. InitializeAnalytics, called from
 * Start, declares the allowed resource currencies and item types from enum names and only then
 * initializes the SDK. A successful authentication sets the custom id and, when one is stored, the
 * Facebook id, and account conversion updates the Facebook id. Level start and end become
 * progression events, chi energy changes become resource events, and successful purchases become
 * business events; the remaining hooks send nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartboostSDK;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using GameAnalyticsSDK;

namespace Assets.Scripts.Analytics
{
	public class GameAnalyticsController : AbstractAnalytics
	{
        /// <summary>
        /// The enum names, not the dictionary strings, are what get declared to the SDK and sent as
        /// currency and item type.
        /// </summary>
        private enum ResourceCurrencies : byte { ChiEnergy }
        private enum ResourceItemTypes : byte { Star, HomeBase, Shield, Spell, Skill }

        /// <summary>
        /// Only the keys are read, to build the declared currency list.
        /// </summary>
        private readonly Dictionary<ResourceCurrencies, string> _resourceCurrencies = new Dictionary<ResourceCurrencies, string>
        {
            { ResourceCurrencies.ChiEnergy, "chiEnergy" }
        };

        /// <summary>
        /// The keys become the declared item types, and the value for Star is sent as the item id
        /// of every chi energy event.
        /// </summary>
        private readonly Dictionary<ResourceItemTypes, string> _resourceItemTypes = new Dictionary<ResourceItemTypes, string>()
        {
            { ResourceItemTypes.Star, "star" },
            { ResourceItemTypes.HomeBase, "homeBase" },
            { ResourceItemTypes.Shield, "shield" },
            { ResourceItemTypes.Spell, "spell" },
            { ResourceItemTypes.Skill, "skill" }
        };

        protected override void Start()
        {
            InitializeAnalytics();
        }

        public override void InitializeAnalytics()
		{
			// ToString on each key gives names such as "ChiEnergy" and "HomeBase". These are the
			// same strings later passed to NewResourceEvent, which GameAnalytics expects to be
			// declared in its settings.
			GameAnalytics.SettingsGA.ResourceCurrencies = _resourceCurrencies.Keys.Select(rc => rc.ToString()).ToList();
            GameAnalytics.SettingsGA.ResourceItemTypes = _resourceItemTypes.Keys.Select(rit => rit.ToString()).ToList();
            // The settings are assigned first so they are in place when the SDK initializes.
            GameAnalytics.Initialize();
        }

		private void SetUserId(string userId)
		{
            GameAnalytics.SetCustomId(userId);
        }

		private void SetPlatformUserId(string platformUserId)
		{
            GameAnalytics.SetFacebookId(platformUserId);
        }

		protected override void RegistrationCompleted(bool isSuccessful, string userId)
		{
			if (!isSuccessful) return;
		}

		protected override void AuthenticationCompleted(bool isSuccessful, string userId)
		{
			if (!isSuccessful) return;

			SetUserId(userId);

			// The Facebook id is set only when the stored platform id is non-empty, so a user
			// without one sends only the custom id.
			if (!string.IsNullOrEmpty(PouSmash.UserData.PlatformUserId))
			{
				SetPlatformUserId(PouSmash.UserData.PlatformUserId);
			}
		}

		protected override void ConvertAccountToFacebookCompleted(bool isSuccessful, bool alreadyHaveFBAccount, string platformUserId)
		{
			if (!isSuccessful) return;

			SetPlatformUserId(platformUserId);
		}

		protected override void TutorialStepChanged(TutorialSteps currentTutorialStep)
		{
		}

		protected override void LevelStarted(EpisodeTypes episodeType, int levelId)
		{
            // The episode type name and the level id string form the two progression tiers, so
            // each level of each episode is tracked separately.
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, episodeType.ToString(), levelId.ToString());
        }

		protected override void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, 
											  int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
		{
			// Success logs Complete with the star count as the score, Fail logs Fail without a
			// score, and any other result sends no event.
			switch (levelResult)
			{
				case LevelResults.Success:
					GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, episodeType.ToString(), levelId.ToString(), starCount);
					break;
				case LevelResults.Fail:
					GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, episodeType.ToString(), levelId.ToString());
					break;
			}
		}

		protected override void SurvivalStarted(EpisodeTypes episodeType)
		{
		}

		protected override void SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
		{
		}

		/// <param name="upgradeLevel">Current level.</param>
		/// <param name="currentLevelId">Current level identifier.</param>
		protected override void SpellUsed(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel, int currentLevelId)
		{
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

		/// <param name="currentLevel">Current level.</param>
		/// <param name="currentLevelId">Current level identifier.</param>
		protected override void SkillUsed(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId)
		{
		}

		protected override void SkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel)
		{
		}

		protected override void SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
		{
		}

		protected override void ChiEnergyChanged(Game.Controllers.ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
		{
            // Spend maps to Sink; every other flow type counts as a Source.
            var flowType = chiFlowType == Game.Controllers.ChiFlowTypes.Spend ? GAResourceFlowType.Sink : GAResourceFlowType.Source;

            // The amount is the change itself, not the running total lastChiAmount. The currency
            // and item type strings match the lists declared in InitializeAnalytics.
            GameAnalytics.NewResourceEvent(flowType, ResourceCurrencies.ChiEnergy.ToString(), changeAmount, ResourceItemTypes.Star.ToString(), _resourceItemTypes[ResourceItemTypes.Star]);
        }

        protected override void AdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
		{
		}
		
		protected override void ChartboostErrorOccured(AdTypes adType, CBImpressionError error)
		{ }
		
		protected override void UnityErrorOccured(AdTypes adType)
		{ }

		protected override void PurchaseItemStarted(ProductTypes productType, string productId, string currency, decimal amount)
		{
		}

		protected override void PurchaseItemSuccessful(string productId, string transactionId, string receipt, string currency, decimal amount)
		{
            // The price is sent in minor units: amount times 100 goes through Convert.ToInt32,
            // which rounds, so 4.99 becomes 499. The item type "ChiPacks" and the cart type
            // "Default" are fixed.
            GameAnalytics.NewBusinessEvent(currency, Convert.ToInt32(amount * 100), "ChiPacks", productId, "Default");
        }

		protected override void PurchaseItemFailed(string productId)
		{
		}

		protected override void PopupOpened(ContentType contentType)
		{
			if (contentType != ContentType.InAppStore && 
				contentType != ContentType.UpgradeSkills && 
				contentType != ContentType.PreferredWeaponShop && 
				contentType != ContentType.RandomShop &&
			    contentType != ContentType.GetFreeChi
			)
			{
				return;
			}
		}

		protected override void CreatureKilled(Game.CharacterBehaviours.StandardEnemyBehaviour enemyBehaviour, HitTypes hitType)
		{
		}

        protected override void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChange)
        {
        }

        protected override void OneSignal_permissionObserver(OSPermissionStateChanges stateChange)
        {
        }
    }
}
