/*
 * Forwards game, account and purchase events from the AbstractAnalytics hooks to Facebook App
 * Events. Every custom event goes through LogAppEvent, and purchases go to FB.LogPurchase. In both
 * cases the event is dropped, not queued, when PouSmash.SocialController.LorlaNia.IsInitialized()
 * returns false. A successful authentication sends three events in order: user id, gender, then
 * login. Guest registration, tutorial steps, successful level completions, Facebook account
 * conversion and successful purchases each map to one event, and the other hooks send nothing.
 */
using System.Collections.Generic;
using ChartboostSDK;
using Facebook.Unity;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Analytics
{
    public class FacebookAnalyticsController : AbstractAnalytics
    {
        protected override void Start()
        {
            InitializeAnalytics();
        }

        public override void InitializeAnalytics()
        {
        }

        /// <param name="userId">User identifier.</param>
        private void SetUserId(string userId)
        {
            // The id is sent as an ordinary custom event named UserId, not set as an identity, so
            // it is logged again on every successful authentication.
            LogAppEvent("UserId", null, new Dictionary<string, object>()
            {
                { "userId", userId }
            });
        }

        /// <summary>
        /// Sets the user gender.
        /// </summary>
        private void SetUserGender()
        {
            // Starts as Unknown, so an empty Facebook gender or any value other than male or
            // female, such as "other", is reported as Unknown.
            Gender gender = Gender.Unknown;

            if (!string.IsNullOrEmpty(PouSmash.SocialController.FacebookGender))
            {
                // The comparison ignores case, so "Male" and "MALE" both map to Male.
                if (PouSmash.SocialController.FacebookGender.Equals("male", System.StringComparison.OrdinalIgnoreCase))
                {
                    gender = Gender.Male;
                }
                else if (PouSmash.SocialController.FacebookGender.Equals("female", System.StringComparison.OrdinalIgnoreCase))
                {
                    gender = Gender.Female;
                }
            }

            // The enum value itself is placed in the parameter dictionary, not a string or a
            // number.
            LogAppEvent("UserGender", null, new Dictionary<string, object>()
            {
                { "gender", gender }
            });
        }

        /// <summary>
        /// This is the single gate for custom events; valueToSum is passed through untouched, and
        /// null means no sum is attached.
        /// </summary>
        private void LogAppEvent(string eventParameterName, float? valueToSum, Dictionary<string, object> parameters)
        {
            // When the social layer is not initialized, the event is discarded rather than kept
            // for later.
            if (!PouSmash.SocialController.LorlaNia.IsInitialized())
            {
                return;
            }

            FB.LogAppEvent(eventParameterName, valueToSum, parameters);
        }

        protected override void RegistrationCompleted(bool isSuccessful, string userId)
        {
            if (!isSuccessful) return;

            // Registration is always tagged with the method Guest, and userId is not included.
            LogAppEvent(AppEventName.CompletedRegistration, null, new Dictionary<string, object>()
            {
                { AppEventParameterName.RegistrationMethod, "Guest" }
            });
        }

        protected override void AuthenticationCompleted(bool isSuccessful, string userId)
        {
            if (!isSuccessful) return;

            // The identity and gender events go out before the login event, each as a separate app
            // event.
            SetUserId(userId);
            SetUserGender();

            // loginCount is read from PouSmash.UserData at the moment of the call.
            LogAppEvent(AnalyticsEvents.Login.ToString(), null, new Dictionary<string, object>()
            {
                { "userId", userId },
                { "loginCount", PouSmash.UserData.TotalLoginCount }
            });
        }

        protected override void ConvertAccountToFacebookCompleted(bool isSuccessful, bool alreadyHaveFBAccount, string platformUserId)
        {
            if (!isSuccessful) return;

            LogAppEvent(AnalyticsEvents.ConvertAccountToFacebook.ToString(), null, new Dictionary<string, object>()
            {
                { "platformUserId", platformUserId }
            });
        }

        protected override void TutorialStepChanged(TutorialSteps currentTutorialStep)
        {
            // Steps not named in either case fall through the switch and send nothing.
            switch (currentTutorialStep)
            {
                // Each of these intermediate steps is logged under one shared custom event, with
                // the step enum as its only parameter.
                case TutorialSteps.GameWelcome:
                case TutorialSteps.KillACreature:
                case TutorialSteps.SelectASpell:
                case TutorialSteps.CastASpell:
                case TutorialSteps.SpellChargeUp:
                case TutorialSteps.LevelCompleted:
                case TutorialSteps.SpinTheWheel:
                case TutorialSteps.AcceptSpinTheWheelReward:
                case TutorialSteps.AbandonSpinTheWheelTutorial:
                    //Custom
                    LogAppEvent(AnalyticsEvents.TutorialStepChange.ToString(), null, new Dictionary<string, object>()
                    {
                        { "currentTutorialStep", currentTutorialStep }
                    });

                    break;
                // Completion uses Facebook's standard tutorial completion event name. Content type
                // carries the step's integer value, content id carries the enum itself, and
                // fb_success is fixed at 1.
                case TutorialSteps.AllStepsCompleted:
                    //Auto Registered
                    LogAppEvent("fb_mobile_tutorial_completion", null, new Dictionary<string, object>()
                    {
                        { AppEventParameterName.ContentType, (int)currentTutorialStep },
                        { AppEventParameterName.ContentID, currentTutorialStep },
                        { "fb_success", 1 }
                    });

                    break;
            }
        }

        protected override void LevelStarted(EpisodeTypes episodeType, int levelId)
        {
        }

        protected override void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount,
                                              int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            // Only successful results are reported; every other result sends nothing.
            if (levelResult != LevelResults.Succeeded)
                return;

            // The level id is reported as the achieved level.
            LogAppEvent(AppEventName.AchievedLevel, null, new Dictionary<string, object>()
            {
                { AppEventParameterName.Level, levelId }
            });
        }

        protected override void SurvivalStarted(EpisodeTypes episodeType)
        {
        }

        protected override void SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
        {
        }

        /// <param name="currentLevel">Current level.</param>
        /// <param name="currentLevelId">Current level identifier.</param>
        protected override void SpellUsed(bool isSuccessful, PlayerSpellTypes spellType, int currentLevel, int currentLevelId)
        {
            if (!isSuccessful) return;
        }

        protected override void PurchaseSpellStarted(PlayerSpellTypes spellType)
        {
        }

        protected override void PurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount)
        {
            if (!isSuccessful) return;
        }

        protected override void UpgradeSpellStarted(PlayerSpellTypes spellType, int upgradeLevel)
        {
        }

        protected override void UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel)
        {
            if (!isSuccessful) return;
        }

        /// <param name="currentLevel">Current level.</param>
        /// <param name="currentLevelId">Current level identifier.</param>
        protected override void SkillUsed(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId)
        {
            if (!isSuccessful) return;
        }

        protected override void SkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel)
        {
        }

        protected override void SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
        {
            if (!isSuccessful) return;
        }

        protected override void ChiEnergyChanged(Game.Controllers.ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
        {
        }

        protected override void AdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo) return;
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
            // The initialization gate is repeated here because the purchase goes straight to
            // FB.LogPurchase instead of through LogAppEvent.
            if (!PouSmash.SocialController.LorlaNia.IsInitialized())
            {
                return;
            }

            // The decimal price is cast to float, so 4.99 becomes roughly 4.99f. The currency
            // passes through unchanged, and the product and transaction ids go in as parameters.
            FB.LogPurchase((float)amount, currency, new Dictionary<string, object>()
            {
                { "productId", productId },
                { "transactionId", transactionId }
            });
        }

        protected override void PurchaseItemFailed(string productId)
        {
        }

        protected override void PopupOpened(ContentType contentType)
        {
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
