using System;
using System.Collections.Generic;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Helpers;
using Assets.Scripts.Helpers.Requests.User;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using ChartboostSDK;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using IO.Branch;

namespace Assets.Scripts.Analytics
{
    /// <summary>
    /// Branch controller.
    /// </summary>
    public class BranchController : AbstractAnalytics
    {
        public static event Action<string, string, string, string> ReferralInfoReceived;
        public static event Action<int> ReferralRewardInfoReceived;

        private bool _isReferredByAnotherUser;

        private const string _branchFirstSessionString = "+is_first_session";
        private const string _branchCampaignString = "~campaign";
        private const string _branchRefUserIdString = "refUserId";
        private const string _branchSharedChannelString = "sharedChannel";
        private const string _branchShareFeatureString = "invite";
        private const string _branchShareChannelString = "Game";

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
        {
            InitializeAnalytics();
        }

        /// <summary>
        /// Initializes the analytics.
        /// </summary>
        public override void InitializeAnalytics()
        {
        }

        /// <summary>
        /// Sets the user identifier.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        private void SetUserId(string userId)
        {
            Branch.setIdentity(userId, delegate(Dictionary<string, object> parameters, string error)
            {
                if (error != null)
                {
                    Debug.LogError("Branch setIdentity failed > " + error);
                }
                else
                {
                    Debug.Log(string.Format("Branch setIdentity install params > {0}", parameters));
                }
            });
        }

        /// <summary>
        /// Callbacks the with branch universal object.
        /// </summary>
        /// <param name="universalObject">Universal object.</param>
        /// <param name="linkProperties">Link properties.</param>
        /// <param name="error">Error.</param>
        public void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error)
        {
            if (error != null)
            {
                Debug.LogError("Branch Error > " + error);
            }
            else
            {
                SetUserId(PouSmash.UserData.UserId);

                Debug.LogError("Universal Object > " + universalObject.ToJsonString());
                Debug.LogError("linkProperties > " + linkProperties.ToJsonString());

                var referringUniversalObject = Branch.getFirstReferringBranchUniversalObject();
                var referringLinkProperties = Branch.getFirstReferringBranchLinkProperties();

                Debug.LogError("Universal Old Object > " + referringUniversalObject.ToJsonString());
                Debug.LogError("linkProperties Old > " + referringLinkProperties.ToJsonString());
                
                var metadata = universalObject.metadata.GetCustomMetadata();
                if (metadata.ContainsKey(_branchFirstSessionString) &&
                    metadata[_branchFirstSessionString].ToLower().Equals("true"))
                {
                    string refCampaign = null;
                    string refChannel = null;
                    string refFeature = null;
                    string refUserId = null;

                    if (metadata.ContainsKey(_branchCampaignString))
                    {
                        refCampaign = metadata[_branchCampaignString];
                    }

                    if (!string.IsNullOrEmpty(linkProperties.channel))
                    {
                        refChannel = linkProperties.channel;
                    }

                    if (!string.IsNullOrEmpty(linkProperties.feature))
                    {
                        refFeature = linkProperties.feature;
                    }

                    if (metadata.ContainsKey(_branchRefUserIdString))
                    {
                        refUserId = metadata[_branchRefUserIdString];
                        _isReferredByAnotherUser = true;
                    }

                    Debug.LogError("BRANCH FIRST SESSION -> refCampaign > " + refCampaign + " + refChannel > " + refChannel  + " + refFeature > " + refFeature + " + refUserId > " + refUserId);
                
                    UserRequestHelper.SetUserReferrerBranch(metadata.ContainsKey(_branchCampaignString) ? metadata[_branchCampaignString] : null, 
                                                            linkProperties.channel, linkProperties.feature,
                                                            metadata.ContainsKey(_branchRefUserIdString) ? metadata[_branchRefUserIdString] : null, 
                                                            OnSetUserReferrerRequestFinished);

                    FireReferralInfoReceived(refCampaign, refChannel, refFeature, refUserId);
                }
            }
        }

        /// <summary>
        /// Raises the set user referrer request finished event.
        /// </summary>
        /// <param name="originalRequest">Original request.</param>
        /// <param name="response">Response.</param>
        private void OnSetUserReferrerRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response == null || response.StatusCode != 200 || !_isReferredByAnotherUser) return;

            PouSmash.UserData.WaitingRefReward = PouSmash.Config.graceChiEnergyReward;
            FireReferralRewardInfoReceived(PouSmash.Config.graceChiEnergyReward);
        }

        /// <summary>
        /// Creates the link.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="canonicalId">Canonical id.</param>
        /// <param name="feature">Feature.</param>
        /// <param name="channel">Channel.</param>
        /// <param name="referredUserId">Referred user identifier.</param>
        /// <param name="image">Image.</param>
        public void CreateLink(string title, string description, string canonicalId, string feature, string channel, string referredUserId = "", string image = "https://i.ytimg.com/vi/HfHh2XMGACw/hqdefault.jpg")
        {
            BranchUniversalObject branchUniversalObject = new BranchUniversalObject
            {
                canonicalIdentifier = canonicalId,
                title = title,
                contentDescription = description,
                imageUrl = image
            };

            if (!string.IsNullOrEmpty(referredUserId))
            {
                branchUniversalObject.metadata.AddCustomMetadata(_branchRefUserIdString, referredUserId);
            }

            BranchLinkProperties branchLinkProperties = new BranchLinkProperties
            {
                feature = feature,
                channel = channel
            };

            Branch.getShortURL(branchUniversalObject, branchLinkProperties, delegate(string url, string error)
            {
                if (error != null)
                {
                    Debug.LogError("Branch getShortURL failed > " + error);
                }
                else
                {
                    Debug.Log(string.Format("URL:\n{7}\n\nTitle: {0}\nDescription: {1}\nCanonicalID: {2}\nFeature: {3}\nChannel: {4}\nReferredUserId: {5}\nImage: {6}\n", title, description, canonicalId, feature, channel, referredUserId, image, url));
                }
            });
        }

        /// <summary>
        /// Shares the invite.
        /// </summary>
        public void ShareInvite()
        {
            BranchUniversalObject branchUniversalObject = new BranchUniversalObject
            {
                contentIndexMode = 1,
                canonicalIdentifier = "RefInviteFriend",
                title = string.Format("Claim your {0:n0} Chi Energy GIFT!", PouSmash.Config.graceChiEnergyReward),
                contentDescription = string.Format("Download now and claim {0:n0} chi energy GIFT!", PouSmash.Config.graceChiEnergyReward),
                imageUrl = "https://i.ytimg.com/vi/HfHh2XMGACw/hqdefault.jpg"
            };

            branchUniversalObject.metadata.AddCustomMetadata(_branchRefUserIdString, PouSmash.UserData.UserId);

            BranchLinkProperties branchLinkProperties = new BranchLinkProperties
            {
                feature = _branchShareFeatureString,
                channel = _branchShareChannelString
            };

            Branch.shareLink(branchUniversalObject, branchLinkProperties, string.Format("Hey! Download POU: The First Smash to receive my {0:n0} chi energy gift.", PouSmash.Config.graceChiEnergyReward), delegate(Dictionary<string, object> result, string error)
                {
                    if (error != null)
                    {
                        Debug.LogError("Branch.shareLink failed > " + error);
                    }
                    else 
                    {
                        if (result != null && result.ContainsKey(_branchSharedChannelString) && !string.IsNullOrEmpty(result[_branchSharedChannelString].ToString()))
                        {
                            //Inviter gets reward
                            var generalInformationParams = new GeneralInformationParams("THANK YOU!", "You will receive your chi enrgy");
                            Nav.Popup.Open(generalInformationParams, true);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Registrations the completed.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="userId">User identifier.</param>
        protected override void RegistrationCompleted(bool isSuccessful, string userId)
        {
            if (!isSuccessful) return;
        }

        /// <summary>
        /// Authentications the completed.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="userId">User identifier.</param>
        protected override void AuthenticationCompleted(bool isSuccessful, string userId)
        {
            if (!isSuccessful) return;

            Branch.initSession(CallbackWithBranchUniversalObject);
        }

        /// <summary>
        /// Converts the account to facebook completed.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="alreadyHaveFBAccount">If set to <c>true</c> already have FB account.</param>
        /// <param name="platformUserId">Platform user identifier.</param>
        protected override void ConvertAccountToFacebookCompleted(bool isSuccessful, bool alreadyHaveFBAccount, string platformUserId)
        {
            if (!isSuccessful) return;

            Branch.userCompletedAction(AnalyticsEvents.ConvertAccountToFacebook.ToString(), new Dictionary<string, object>()
            {
                { "platformUserId", platformUserId }
            });
        }

        /// <summary>
        /// Tutorials the step changed.
        /// </summary>
        /// <param name="currentTutorialStep">Current tutorial step.</param>
        protected override void TutorialStepChanged(TutorialSteps currentTutorialStep)
        {
        }

        /// <summary>
        /// Levels the started.
        /// </summary>
        /// <param name="episodeType">Episode type.</param>
        /// <param name="levelId">Level identifier.</param>
        protected override void LevelStarted(EpisodeTypes episodeType, int levelId)
        {
        }

        /// <summary>
        /// Levels the completed.
        /// </summary>
        /// <param name="levelResult">Level result.</param>
        /// <param name="episodeType">Episode type.</param>
        /// <param name="levelId">Level identifier.</param>
        /// <param name="starCount">Star count.</param>
        /// <param name="earnedReward">Earned reward.</param>
        /// <param name="remainingHealth">Remaining health.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="isCivilianSmashed">If set to <c>true</c> is civilian smashed.</param>
        protected override void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, 
                                               int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
        }

        /// <summary>
        /// Survivals the started.
        /// </summary>
        /// <param name="episodeType">Episode type.</param>
        protected override void SurvivalStarted(EpisodeTypes episodeType)
        {
        }

        /// <summary>
        /// Survivals the completed.
        /// </summary>
        /// <param name="episodeType">Episode type.</param>
        /// <param name="reward">Reward.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="waveNo">Wave no.</param>
        protected override void SurvivalCompleted(EpisodeTypes episodeType, int reward, float duration, int waveNo)
        {
        }

        /// <summary>
        /// Spells the used.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="spellType">Spell type.</param>
        /// <param name="upgradeLevel">Current level.</param>
        /// <param name="currentLevelId">Current level identifier.</param>
        protected override void SpellUsed(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel, int currentLevelId)
        {
            if (!isSuccessful) return;
        }

        /// <summary>
        /// Purchases the spell started.
        /// </summary>
        /// <param name="spellType">Spell type.</param>
        protected override void PurchaseSpellStarted(PlayerSpellTypes spellType)
        {
        }

        /// <summary>
        /// Purchases the spell completed.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="spellType">Spell type.</param>
        /// <param name="amount">Amount.</param>
        protected override void PurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount)
        {
        }

        /// <summary>
        /// Upgrades the spell started.
        /// </summary>
        /// <param name="spellType">Spell type.</param>
        /// <param name="upgradeLevel">Upgrade level.</param>
        protected override void UpgradeSpellStarted(PlayerSpellTypes spellType, int upgradeLevel)
        {
        }

        /// <summary>
        /// Upgrades the spell completed.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="spellType">Spell type.</param>
        /// <param name="upgradeLevel">Upgrade level.</param>
        protected override void UpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int upgradeLevel)
        {
            if (!isSuccessful) return;
        }

        /// <summary>
        /// Skills the used.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="skillType">Skill type.</param>
        /// <param name="currentLevel">Current level.</param>
        /// <param name="currentLevelId">Current level identifier.</param>
        protected override void SkillUsed(bool isSuccessful, PlayerSkillTypes skillType, int currentLevel, int currentLevelId)
        {
            if (!isSuccessful) return;
        }

        /// <summary>
        /// Skills the upgrade started.
        /// </summary>
        /// <param name="skillType">Skill type.</param>
        /// <param name="upgradeLevel">Upgrade level.</param>
        protected override void SkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel)
        {
        }

        /// <summary>
        /// Skills the upgrade completed.
        /// </summary>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="skillType">Skill type.</param>
        /// <param name="upgradeLevel">Upgrade level.</param>
        protected override void SkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
        {
            if (!isSuccessful) return;
        }

        /// <summary>
        /// Chies the energy changed.
        /// </summary>
        /// <param name="chiFlowType">Chi flow type.</param>
        /// <param name="changeAmount">Change amount.</param>
        /// <param name="lastChiAmount">Last chi amount.</param>
        protected override void ChiEnergyChanged(ChiFlowTypes chiFlowType, int changeAmount, int lastChiAmount)
        {
        }

        /// <summary>
        /// Ads the finished.
        /// </summary>
        /// <param name="adType">Ad type.</param>
        /// <param name="isSuccessful">If set to <c>true</c> is successful.</param>
        /// <param name="mediationType">Mediation type.</param>
        protected override void AdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo) return;
        }

        /// <summary>
        /// Chartboosts the error occured.
        /// </summary>
        /// <param name="adType">Ad type.</param>
        /// <param name="error">Error.</param>
        protected override void ChartboostErrorOccured(AdTypes adType, CBImpressionError error)
        {
        }

        /// <summary>
        /// Uniteds the error occured.
        /// </summary>
        /// <param name="adType">Ad type.</param>
        protected override void UnityErrorOccured(AdTypes adType)
        {
        }

        /// <summary>
        /// Purchases the item started.
        /// </summary>
        /// <param name="productType">Product type.</param>
        /// <param name="productId">Product identifier.</param>
        /// <param name="currency">Currency.</param>
        /// <param name="amount">Amount.</param>
        protected override void PurchaseItemStarted(ProductTypes productType, string productId, string currency, decimal amount)
        {
            Branch.userCompletedAction(AnalyticsEvents.PaymentStart.ToString(), new Dictionary<string, object>()
            {
                { "$canonical_identifier_list", new string[] { productId } },
                { "$currency", currency },
                { "$amount", amount }
            });
        }

        /// <summary>
        /// Purchases the item successful.
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <param name="transactionId">Transaction identifier.</param>
        /// <param name="receipt">Receipt.</param>
        /// <param name="currency">Currency.</param>
        /// <param name="amount">Amount.</param>
        protected override void PurchaseItemSuccessful(string productId, string transactionId, string receipt, string currency, decimal amount)
        {
            Branch.userCompletedAction(AnalyticsEvents.PaymentSuccessful.ToString(), new Dictionary<string, object>()
            {
                { "$canonical_identifier_list", new string[] { productId } },
                { "$currency", currency },
                { "$amount", amount },
                { "transactionId", transactionId }
            });

            if (PouSmash.UserData.TotalPaymentCount > 0)
            {
                return;
            }

            Branch.userCompletedAction(AnalyticsEvents.FirstPayment.ToString(), new Dictionary<string, object>()
            {
                { "$canonical_identifier_list", new string[] { productId } }
            });
        }
        
        /// <summary>
		/// Purchases the item faield.
		/// </summary>
		/// <param name="productId">Product identifier.</param>
		protected override void PurchaseItemFailed(string productId)
        {
            Branch.userCompletedAction(AnalyticsEvents.PaymentFail.ToString(), new Dictionary<string, object>()
            {
                { "$canonical_identifier_list", new string[] { productId } }
            });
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

        private void FireReferralInfoReceived(string refCampaign, string refChannel, string refFeature, string refUserId)
        {
            if (ReferralInfoReceived != null)
            {
                ReferralInfoReceived(refCampaign, refChannel, refFeature, refUserId);
            }
        }

        private void FireReferralRewardInfoReceived(int reward)
        {
            if (ReferralRewardInfoReceived != null)
            {
                ReferralRewardInfoReceived(reward);
            }
        }
    }
}
