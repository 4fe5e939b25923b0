/*
 * Forwards gameplay, account, purchase, ad and notification hooks to Unity Analytics. Each hook
 * becomes either a standard AnalyticsEvent (signup, tutorial, level, screen visit) or a custom
 * event named by the string form of an AnalyticsEvents member. Each override builds a fresh
 * parameter dictionary from its arguments and from shared game state read at send time, such as
 * PouSmash.UserData, the current wave number and the last ad source. Many handlers return early
 * when their isSuccessful flag is false, so they record only completed actions. A send whose
 * AnalyticsResult is not Ok is logged as a warning and is not retried or queued.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using ChartboostSDK;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Analytics
{
    using Analytics = UnityEngine.Analytics.Analytics;

    /// <summary>
    /// Unity Analytics implementation of the AbstractAnalytics hooks. It keeps no fields of its
    /// own; every value it reports comes from hook arguments or from PouSmash and its controllers
    /// at the moment the hook runs.
    /// </summary>
    public class UnityAnalyticsController : AbstractAnalytics
    {
        #region UnityFunctions

        /// <summary>
        /// Unity calls Start once when the component first becomes enabled; that call is what runs
        /// InitializeAnalytics.
        /// </summary>
        protected override void Start()
        {
            InitializeAnalytics();
        }

        #endregion UnityFunctions

        #region AbstractAnalyticsFunctions

        public override void InitializeAnalytics()
        {
        }

        /// <summary>
        /// Registers the id with Unity Analytics so that later events are attributed to this user.
        /// AuthenticationCompleted calls it before sending its own events, so those events already
        /// carry the id.
        /// </summary>
        private void SetUserId(string userId)
        {
            AnalyticsResult analyticsResult = Analytics.SetUserId(userId);
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Set User ID Event: " + analyticsResult);
        }

        private void SetUserGender()
        {
            Gender userGender = Gender.Unknown;
            // A null or empty Facebook gender leaves Unknown.
            if (!string.IsNullOrEmpty(PouSmash.SocialController.FacebookGender))
            {
                // The comparison is exact and case-sensitive. "male" maps to Male, and any other
                // non-empty value, including "Male", maps to Female.
                if (PouSmash.SocialController.FacebookGender.Equals("male"))
                    userGender = Gender.Male;
                else
                    userGender = Gender.Female;
            }

            AnalyticsResult analyticsResult = Analytics.SetUserGender(userGender);
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Set User Gender Event: " + analyticsResult);
        }

        private void SetUserAge()
        {
        }

        /// <summary>
        /// Failed registrations are dropped. A successful one is reported as the standard
        /// UserSignup event with AuthorizationNetwork.Internal and the new user id as a parameter.
        /// </summary>
        protected override void RegistrationCompleted(bool isSuccessful, string userId)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult =
                AnalyticsEvent.UserSignup(AuthorizationNetwork.Internal, new Dictionary<string, object>
                {
                    {"userId", userId}
                });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Registration Completed Event: " + analyticsResult);
        }

        /// <summary>
        /// Only a successful authentication sends anything. It then sends three things in order:
        /// the user id, an environment-tagged event, and the Login event.
        /// </summary>
        protected override void AuthenticationCompleted(bool isSuccessful, string userId)
        {
            if (isSuccessful == false)
                return;

            SetUserId(userId);
            // The event name comes from the client environment. Live sends "LiveUser", and any
            // other environment value sends "TestUser", so live and test sign-ins fall into
            // separate event streams.
            AnalyticsResult analyticsResult = Analytics.CustomEvent(
                ClientEnvironmentController.Instance.ClientEnvironment == ClientEnvironment.Live
                    ? "LiveUser"
                    : "TestUser",
                new Dictionary<string, object>
                {
                    {"userId", userId}
                });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Authentication Completed Event: " + analyticsResult);

            // The Login event carries the running login total read from UserData at this moment,
            // so it reflects whatever that counter holds when authentication completes.
            Analytics.CustomEvent(AnalyticsEvents.Login.ToString(), new Dictionary<string, object>
            {
                {"userId", userId},
                {"loginCount", PouSmash.UserData.TotalLoginCount}
            });
        }

        /// <summary>
        /// Only successful conversions are recorded, keyed by the platform user id passed in.
        /// </summary>
        protected override void ConvertAccountToFacebookCompleted(bool isSuccessful, bool alreadyHaveFBAccount,
            string platformUserId)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult = Analytics.CustomEvent(
                AnalyticsEvents.ConvertAccountToFacebook.ToString(),
                new Dictionary<string, object>
                {
                    {"platformUserId", platformUserId}
                });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Convert Account To Facebook Event: " + analyticsResult);
        }

        /// <summary>
        /// Maps tutorial progress onto Unity's three tutorial events. FirstTapFinished starts the
        /// tutorial, the eight listed intermediate steps report progress, and Finished completes
        /// it. Any step not named in a case sends nothing.
        /// </summary>
        protected override void TutorialStepChanged(TutorialSteps currentTutorialStep)
        {
            switch (currentTutorialStep)
            {
                case TutorialSteps.FirstTapFinished:
                    // A null tutorial id is passed, so the tutorial is told apart only by the enum
                    // value placed in the parameters.
                    AnalyticsResult analyticsResult = AnalyticsEvent.TutorialStart(null, new Dictionary<string, object>
                    {
                        {"currentTutorialStep", currentTutorialStep}
                    });

                    if (analyticsResult != AnalyticsResult.Ok)
                        Debug.LogWarning(" Tutorial Start Event: " + analyticsResult);
                    break;

                case TutorialSteps.ThirdTapFinished:
                case TutorialSteps.FourthTapFinished:
                case TutorialSteps.FifthTapFinished:
                case TutorialSteps.SixthTapFinished:
                case TutorialSteps.SkillSelected:
                case TutorialSteps.SpellSelected:
                case TutorialSteps.SkillTested:
                case TutorialSteps.SpellTested:
                    // The step index is the underlying integer of the TutorialSteps value.
                    // Renumbering or reordering that enum therefore changes the indices reported
                    // for the same steps.
                    AnalyticsResult analyticsResult2 = AnalyticsEvent.TutorialStep((int)currentTutorialStep, null,
                        new Dictionary<string, object> { { "currentTutorialStep", currentTutorialStep } });

                    if (analyticsResult2 != AnalyticsResult.Ok)
                        Debug.LogWarning(currentTutorialStep + " Tutorial Step Event: " + analyticsResult2);
                    break;

                case TutorialSteps.Finished:
                    AnalyticsResult analyticsResult3 = AnalyticsEvent.TutorialComplete(null,
                        new Dictionary<string, object> { { "currentTutorialStep", currentTutorialStep } });

                    if (analyticsResult3 != AnalyticsResult.Ok)
                        Debug.LogWarning(" Tutorial Completed Event: " + analyticsResult3);
                    break;
            }
        }

        /// <summary>
        /// The episode type is sent as its integer value. lastChiAmount is the player's chi energy
        /// read from UserData at the moment the level starts.
        /// </summary>
        protected override void LevelStarted(EpisodeTypes episodeType, int levelId)
        {
            AnalyticsResult analyticsResult = AnalyticsEvent.LevelStart(levelId, new Dictionary<string, object>
            {
                {"episodeType", (int)episodeType},
                {"lastChiAmount", PouSmash.UserData.UserCurrency.chiEnergy}
            });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning("Level Started Event: " + analyticsResult);
        }

        /// <summary>
        /// Only Succesful and Quit results send anything. For Quit, remainingHealth decides which
        /// event is sent. For example, with 3 health left it sends LevelQuit, the player leaving a
        /// level they could still play. With 0 or less it sends LevelFail, and isCivilianSmashed is
        /// added there.
        /// </summary>
        protected override void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId,
            int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            switch (levelResult)
            {
                case LevelResults.Succesful:
                    // Success reports stars, reward, remaining health and duration against the
                    // level id.
                    AnalyticsResult analyticsResult = AnalyticsEvent.LevelComplete(levelId, new Dictionary<string, object>
                    {
                        {"episodeType", (int)episodeType},
                        {"starCount", starCount},
                        {"earnedReward", earnedReward},
                        {"remainingHealth", remainingHealth},
                        {"duration", duration}
                    });

                    if (analyticsResult != AnalyticsResult.Ok)
                        Debug.LogWarning("Level Succeeded Event: " + analyticsResult);
                    break;

                case LevelResults.Quit:
                    if (remainingHealth > 0)
                    {
                        // The wave number is read live from the game panel's WaveManager, so it is
                        // the wave in progress when the quit is reported.
                        AnalyticsEvent.LevelQuit(levelId, new Dictionary<string, object>
                        {
                            {"episodeType", (int)episodeType},
                            {"duration", duration},
                            {"waveId", PouSmash.GamePanelView.WaveManager.CurrentWaveNumber},
                            {"remainingHealth", remainingHealth}
                        });

                        Debug.LogWarning("Quit Analytic Sent, Level: " + levelId + " wave: " + PouSmash.GamePanelView.WaveManager.CurrentWaveNumber);
                    }
                    else
                    {
                        // The failure event carries isCivilianSmashed instead of remaining health,
                        // since health is already known to be zero or below here.
                        AnalyticsResult analyticsResult2 = AnalyticsEvent.LevelFail(levelId, new Dictionary<string, object>
                        {
                            {"episodeType", (int)episodeType},
                            {"duration", duration},
                            {"waveId", PouSmash.GamePanelView.WaveManager.CurrentWaveNumber},
                            {"isCivilianSmashed", isCivilianSmashed}
                        });

                        if (analyticsResult2 != AnalyticsResult.Ok)
                            Debug.LogWarning("Level Failed Event: " + analyticsResult2);
                    }
                    break;
            }
        }

        /// <summary>
        /// Survival runs have no level id, so they go through custom events and not the standard
        /// level events. The episode type is sent as an integer, as in LevelStarted.
        /// </summary>
        protected override void SurvivalStarted(EpisodeTypes episodeType)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SurvivalStart.ToString(), new Dictionary<string, object>
            {
                {"episodeType", (int)episodeType}
            });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Survival Started Event: " + analyticsResult);
        }

        /// <summary>
        /// waveNo is taken from the argument here, not from WaveManager, unlike the level and usage
        /// events.
        /// </summary>
        protected override void SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SurvivalComplete.ToString(), new Dictionary<string, object>
            {
                {"episodeType", (int)episodeType},
                {"reward", reward},
                {"duration", duration},
                {"waveNo", waveNo}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Survival Complete Event: " + analyticsResult);
        }

        /// <summary>
        /// Failed casts are dropped. The caller supplies both currentLevel and currentLevelId, and
        /// the current wave comes from WaveManager.
        /// </summary>
        protected override void SpellUsed(bool isSuccessful, PlayerSpellTypes spellType, int currentLevel, int currentLevelId)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SpellUse.ToString(), new Dictionary<string, object>
            {
                {"spellType", spellType},
                {"currentLevel", currentLevel},
                {"levelId", currentLevelId},
                {"waveId", PouSmash.GamePanelView.WaveManager.CurrentWaveNumber}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Spell Used Event: " + analyticsResult);
        }

        /// <summary>
        /// Unlike PurchaseSpellCompleted, this takes no success flag and always sends. The spell
        /// type enum is sent as the value itself.
        /// </summary>
        protected override void PurchaseSpellStarted(PlayerSpellTypes spellType)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SpellPurchaseStart.ToString(), new Dictionary<string, object>
            {
                {"spellType", spellType}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Purchase Spell Started Event: " + analyticsResult);
        }

        /// <summary>
        /// Only successful purchases are recorded, with the amount bought.
        /// </summary>
        protected override void PurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SpellPurchaseComplete.ToString(), new Dictionary<string, object>
            {
                {"spellType", spellType},
                {"amount", amount}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning("Purchase Spell Completed Event: " + analyticsResult);
        }

        /// <summary>
        /// Sent unconditionally with the level being upgraded to, as given by the caller.
        /// </summary>
        protected override void UpgradeSpellStarted(PlayerSpellTypes spellType, int upgradeLevel)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SpellUpgradeStart.ToString(), new Dictionary<string, object>
            {
                {"spellType", spellType},
                {"upgradeLevel", upgradeLevel}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Upgrade Spell Started Event: " + analyticsResult);
        }

        /// <summary>
        /// Only successful upgrades are recorded. It pairs with UpgradeSpellStarted through the
        /// shared spellType and upgradeLevel parameters.
        /// </summary>
        protected override void UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SpellUpgradeComplete.ToString(), new Dictionary<string, object>
            {
                {"spellType", spellType},
                {"upgradeLevel", upgradeLevel}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Upgrade Spell Completed Event: " + analyticsResult);
        }

        /// <summary>
        /// Mirrors SpellUsed for skills, dropping unsuccessful uses and tagging the live wave
        /// number.
        /// </summary>
        protected override void SkillUsed(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SkillUse.ToString(), new Dictionary<string, object>
            {
                {"skillType", skillType},
                {"currentLevel", currentLevel},
                {"levelId", currentLevelId},
                {"waveId", PouSmash.GamePanelView.WaveManager.CurrentWaveNumber}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Skill Used Event: " + analyticsResult);
        }

        /// <summary>
        /// Sent unconditionally, like UpgradeSpellStarted.
        /// </summary>
        protected override void SkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SkillUpgradeStart.ToString(), new Dictionary<string, object>
            {
                {"skillType", skillType},
                {"upgradeLevel", upgradeLevel}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Skill Upgrade Started Event: " + analyticsResult);
        }

        /// <summary>
        /// Only successful skill upgrades are recorded.
        /// </summary>
        protected override void SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
        {
            if (isSuccessful == false)
                return;

            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.SkillUpgradeComplete.ToString(), new Dictionary<string, object>
            {
                {"skillType", skillType},
                {"upgradeLevel", upgradeLevel}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Skill Upgrade Completed Event: " + analyticsResult);
        }

        /// <summary>
        /// The direction chooses both the event name and the parameter key: decreaseAmount for
        /// Decrease, increaseAmount for Increase. Both also carry lastChiAmount. Any other flow
        /// type sends nothing. A successful send is logged as well as a failed one.
        /// </summary>
        protected override void ChiEnergyChanged(ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
        {
            switch (chiFlowType)
            {
                case ChiFlowTypes.Decrease:

                    AnalyticsResult analyticsResultIncrease = Analytics.CustomEvent(AnalyticsEvents.ChiEnergyDecrease.ToString(), new Dictionary<string, object>
                    {
                        {"decreaseAmount", changeAmount},
                        {"lastChiAmount", lastChiAmount}
                    });
                    if (analyticsResultIncrease != AnalyticsResult.Ok)
                        Debug.LogWarning(" Chi Energy Decrease Event: " + analyticsResultIncrease);
                    else
                        Debug.LogWarning("Chi Energy Decrease Successful.. Amount:  " + changeAmount);
                    break;

                case ChiFlowTypes.Increase:
                    AnalyticsResult analyticsResDecrease = Analytics.CustomEvent(AnalyticsEvents.ChiEnergyIncrease.ToString(), new Dictionary<string, object>
                    {
                        {"increaseAmount", changeAmount},
                        {"lastChiAmount", lastChiAmount}
                    });
                    if (analyticsResDecrease != AnalyticsResult.Ok)
                        Debug.LogWarning(" Chi Energy Increase Event: " + analyticsResDecrease);
                    else
                        Debug.LogWarning("Chi Energy Increase Successful.. Amount:  " + changeAmount);
                    break;
            }
        }

        /// <summary>
        /// Only rewarded videos are recorded, and the result is sent whether or not the video
        /// succeeded.
        /// </summary>
        protected override void AdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo)
                return;

            AdSource adSource = Assets.Scripts.PouSmash.Instance.GalriTroController.LastAdSource;
            int currentLevel;
            // The level id is -1 when the ad was shown from StartGame or Rogue, or when no level
            // is loaded. The null check sits in the same condition, so the else branch never reads
            // id from a null level. For example, a rewarded video during level 12 with source not
            // StartGame or Rogue reports 12, and one from StartGame reports -1.
            if (adSource == AdSource.StartGame || adSource == AdSource.Rogue || Assets.Scripts.PouSmash.Instance.LevelController.CurrentLevel == null)
                currentLevel = -1;
            else
                currentLevel = Assets.Scripts.PouSmash.Instance.LevelController.CurrentLevel.id;

            Debug.LogError("lastAdSource > " + adSource);
            Debug.LogError("levelId > " + currentLevel);

            // mediationType is sent as a string, while adType and adSource are sent as their enum
            // values.
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.RewardedVideoWatch.ToString(), new Dictionary<string, object>
            {
                {"isSuccessful", isSuccessful},
                {"adType", adType},
                {"mediationType", mediationType.ToString()},
                {"adSource", Assets.Scripts.PouSmash.Instance.GalriTroController.LastAdSource},
                {"levelID", currentLevel}
            });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Ad Finished Event: " + analyticsResult);
            else
                Debug.LogWarning("Video Watched... Ad Source: " + Assets.Scripts.PouSmash.Instance.GalriTroController.LastAdSource);
        }

        /// <summary>
        /// Records Chartboost impression failures with the failing ad type and the
        /// CBImpressionError value.
        /// </summary>
        protected override void ChartboostErrorOccured(AdTypes adType, CBImpressionError error)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.ChartboostAdError.ToString(), new Dictionary<string, object>
            {
                {"adType", adType},
                {"error", error}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning("Chartboost Error Occured Event: " + analyticsResult);
        }

        /// <summary>
        /// Unity Ads failures carry only the ad type.
        /// </summary>
        protected override void UnityErrorOccured(AdTypes adType)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.UnityAdError.ToString(), new Dictionary<string, object>
            {
                {"adType", adType}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning("Unity Error Occured Event: " + analyticsResult);
        }

        /// <summary>
        /// Sent when a store purchase begins, with the product, its type, currency and price. Like
        /// the other start events it has no success flag.
        /// </summary>
        protected override void PurchaseItemStarted(ProductTypes productType, string productId, string currency, decimal amount)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.PaymentStart.ToString(), new Dictionary<string, object>
            {
                {"productType", productType},
                {"productId", productId},
                {"currency", currency},
                {"amount", amount}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Purchase Item Started Event: " + analyticsResult);
        }

        /// <summary>
        /// A successful purchase is sent three ways. First comes Unity's built-in Transaction,
        /// which carries revenue in Unity's own form. Next comes a PaymentSuccessful custom event
        /// that adds the transaction id. Last comes a FirstPayment event, which is conditional.
        /// </summary>
        protected override void PurchaseItemSuccessful(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
            AnalyticsResult analyticsSend = Analytics.Transaction(productId, amount, currency);

            if (analyticsSend != AnalyticsResult.Ok)
                Debug.LogWarning(" Transaction Event: " + analyticsSend);

            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.PaymentSuccessful.ToString(),
                new Dictionary<string, object>
                {
                    {"productId", productId},
                    {"transactionId", transactionId},
                    {"currency", currency},
                    {"amount", amount}
                });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Payment Successful Event: " + analyticsResult);
            // FirstPayment is sent only while TotalPaymentCount is zero or below when this runs.
            // For example, a count of 0 sends it and a count of 1 returns early. When that counter
            // is updated relative to this call therefore decides whether a first purchase is
            // reported.
            if (PouSmash.UserData.TotalPaymentCount > 0)
                return;
            AnalyticsResult totalPayment = Analytics.CustomEvent(AnalyticsEvents.FirstPayment.ToString(),
                new Dictionary<string, object>
                {
                    {"productId", productId}
                });

            if (totalPayment != AnalyticsResult.Ok)
                Debug.LogWarning(" First Payment Event: " + totalPayment);
        }

        /// <summary>
        /// Failed purchases are reported by product id only.
        /// </summary>
        protected override void PurchaseItemFailed(string productId)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.PaymentFail.ToString(), new Dictionary<string, object>
            {
                {"productId", productId}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(" Purchase Item Failed Event: " + analyticsResult);
        }

        /// <summary>
        /// Only seven screens are tracked: main menu, shop, leaderboard, daily reward and three
        /// offer types. Any other content type returns without sending.
        /// </summary>
        protected override void PopupOpened(ContentType contentType)
        {
            if (contentType != ContentType.MainMenu && contentType != ContentType.Shop &&
                contentType != ContentType.Leaderboard && contentType != ContentType.DailyReward &&
                contentType != ContentType.SpecialOffer && contentType != ContentType.NeonOffer &&
                contentType != ContentType.CoinOffer)
                return;

            // The screen name and the contentType parameter are both the enum's string form, so
            // renaming a ContentType member changes the reported screen name.
            AnalyticsResult analyticsResult = AnalyticsEvent.ScreenVisit(contentType.ToString(), new Dictionary<string, object>
            {
                {"contentType", contentType.ToString()}
            });
            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning(contentType + " Popup Opened Event: " + analyticsResult);
        }

        protected override void CreatureKilled(StandardEnemyBehaviour enemyBehaviour, HitTypes hitType)
        {
        }

        /// <summary>
        /// Both OneSignal handlers share one event name and are told apart by the parameter key.
        /// Here the key is NotificationStateChangeTo, holding the new subscribed flag.
        /// </summary>
        protected override void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChange)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.OneSignalNotificationStateChanged.ToString(), new Dictionary<string, object>
            {
                {"NotificationStateChangeTo", stateChange.to.subscribed}
            });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning("Notification Subscription Event: " + analyticsResult);
            Debug.LogError("Change State To:" + stateChange.to.subscribed);
        }

        /// <summary>
        /// Uses the same event name as the subscription handler. The key here is
        /// NotificationPermissionChangeTo, holding the new permission status.
        /// </summary>
        protected override void OneSignal_permissionObserver(OSPermissionStateChanges stateChange)
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(AnalyticsEvents.OneSignalNotificationStateChanged.ToString(), new Dictionary<string, object>
            {
                {"NotificationPermissionChangeTo", stateChange.to.status}
            });

            if (analyticsResult != AnalyticsResult.Ok)
                Debug.LogWarning("Notification Permission Event: " + analyticsResult);
            Debug.LogError("Change Permission To:" + stateChange.to.status);
        }

        #endregion AbstractAnalyticsFunctions
    }
}
