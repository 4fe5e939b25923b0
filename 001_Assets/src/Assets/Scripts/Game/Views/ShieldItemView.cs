/*
 * Lets the player buy a shield for an episode, either by paying its chi cost or by watching a
 * rewarded video ad, and reports the outcome through two static events. InitShieldItem must run
 * first, because it stores the episode that every later lookup uses and sets the icon, cost,
 * ownership mark and tutorial-dependent buttons. Both buy paths refuse a shield that is not better
 * than the one already owned for the episode, and both end in BuyShieldRequest. The server
 * callback of that request updates currency, chi and owned shields. The _isProcessContinue flag
 * blocks a second request while one is running.
 */
using System;
using Assets.Scripts.DTOs.ShieldData;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using BestHTTP;
using ChartboostSDK;
using I2.Loc;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class ShieldItemView : MonoBehaviour
    {
        public int ShieldType;
        public Text ChiAmountText;
        public Text BuyText;
        public RectTransform ChiPanel;
        public Image ShieldImage;
        public Animator ChiAnimator;
        public Image OwnershipSign;
        public Button ButtonBuyShieldWithAd;
        /// <summary>
        /// Raised with the shield type just before the buy request is sent.
        /// </summary>
        public static event Action<int> PurchaseShieldStarted;
        /// <summary>
        /// Raised once the server answers, with success true only for HTTP 200.
        /// </summary>
        public static event Action<bool, int> PurchaseShieldCompleted;
        /// <summary>
        /// Set by the ad's virtual currency callback; the purchase after the ad goes ahead only
        /// when it is true.
        /// </summary>
        private bool _isVideoWatched;
        /// <summary>
        /// True while a buy request or ad flow is running; BuyShieldRequest returns early while it
        /// is set.
        /// </summary>
        private bool _isProcessContinue;
        private PouSmash _pouSmash { get { return PouSmash.Instance; } }
        private EpisodeTypes _selectedEpisodeType;

        void OnEnable()
        {
            // Re-enabled each time the view is shown, since starting a rewarded ad turns it off.
            if (ButtonBuyShieldWithAd != null)
            {
                ButtonBuyShieldWithAd.interactable = true;
            }
        }

        public void InitShieldItem(EpisodeTypes episodeType, bool isPopup = false)
        {
            _selectedEpisodeType = episodeType;
            ShieldImage.sprite = _pouSmash.GeneralSpriteHandler.GetShieldIconWithId(episodeType, ShieldType);

            if (ChiAmountText != null)
            {
                // ShieldType is the key into the episode's shield table, and BuyButtonClick uses
                // the same key to read the cost.
                ChiAmountText.text = "x" + _pouSmash.EpisodeShields[(int)_selectedEpisodeType].EpisodeShieldsDictionary[ShieldType].Cost.ConvertToDottedNumber();
            }
            if (OwnershipSign != null)
            {
                if (_pouSmash.UserData.UserShields.ContainsKey((int)_selectedEpisodeType))
                {
                    // Marked as owned only when the user's shield for this episode has exactly
                    // this type.
                    OwnershipSign.enabled = _pouSmash.UserData.UserShields[(int)_selectedEpisodeType].Shield.ShieldType == ShieldType;
                }
                else
                {
                    OwnershipSign.enabled = false;
                }
            }

            if (ChiAnimator != null)
            {
                // The clip name embeds the shield type, so type 2 plays "ChiLevel02Animation".
                ChiAnimator.Play(string.Format("ChiLevel0{0}Animation", ShieldType));
            }

            if (BuyText != null)
            {
                if (ChiPanel != null)
                {
                    // During the BuyGoldenChakra tutorial step the chi cost is hidden and the
                    // label shows the gift text. At every other step the label is hidden.
                    ChiPanel.gameObject.SetActive(!(_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.BuyGoldenChakra));
                }

                BuyText.gameObject.SetActive(_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.BuyGoldenChakra);
                BuyText.text = _pouSmash.TutorialManager.CurrentTutorialStep != TutorialSteps.BuyGoldenChakra ? ScriptLocalization.Common_Buy.ToUpper(PouSmash.UserCultereInfo) : ScriptLocalization.Common_Gift.ToUpper(PouSmash.UserCultereInfo);
            }

            if (ButtonBuyShieldWithAd != null)
            {
                // In a popup the ad button is hidden only during BuyGoldenChakra. Elsewhere it
                // shows only once the tutorial step number is past BuyGoldenChakra.
                ButtonBuyShieldWithAd.gameObject.SetActive(isPopup ? !(_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.BuyGoldenChakra) : (int)_pouSmash.TutorialManager.CurrentTutorialStep > (int)TutorialSteps.BuyGoldenChakra);
            }
        }

        public void OnClickShieldInfoButton()
        {
            // The handler removes itself on its first call, so each click hears at most one answer
            // from the info popup.
            ShieldInfoPopupView.PurchaseButtonClickedEvent += ShieldInfoPopupViewOnPurchaseButtonClickedEvent;
            Nav.Popup.Open(new ShieldInfoPopupParams(_selectedEpisodeType, ShieldType), true);
        }

        private void ShieldInfoPopupViewOnPurchaseButtonClickedEvent(bool isVideoWatched)
        {
            ShieldInfoPopupView.PurchaseButtonClickedEvent -= ShieldInfoPopupViewOnPurchaseButtonClickedEvent;

            // When the popup reports the video as watched, the ad purchase runs instead of the chi
            // purchase.
            if (isVideoWatched)
            {
                BuyShieldWithAd();
                return;
            }

            BuyButtonClick();
        }

        public void BuyButtonClick()
        {
            if (_pouSmash.UserData.DoesUserHaveShield())
            {
                if (_pouSmash.UserData.UserShields.ContainsKey((int)_selectedEpisodeType))
                {
                    var currentEpisodeShield = _pouSmash.UserData.UserShields[(int)_selectedEpisodeType].Shield;

                    // Shields are ranked by type number. Owning a higher type blocks the buy with
                    // one message, and owning the same type blocks it with another.
                    if (currentEpisodeShield.ShieldType > ShieldType)
                    {
                        Nav.Popup.Open(new ErrorPopupParams(ScriptLocalization.Common_Shield_BetterShieldAlreadyOwned, ErrorCodes.UserAlreadyHasShield), true);
                        return;
                    }
                    if (currentEpisodeShield.ShieldType == ShieldType)
                    {
                        Nav.Popup.Open(new ErrorPopupParams(ScriptLocalization.Common_Shield_AlreadyOwned, ErrorCodes.UserAlreadyHasShield), true);
                        return;
                    }
                }
            }


            var costOfShield = _pouSmash.EpisodeShields[(int)_selectedEpisodeType].EpisodeShieldsDictionary[ShieldType].Cost;

            // In the BuyGoldenChakra step, shield type 3 is requested as a free, video-flagged
            // purchase when no level is loaded or level 8 or higher has been reached. Otherwise it
            // falls through to the normal cost check.
            if (_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.BuyGoldenChakra && ShieldType == 3)
            {
                if (_pouSmash.LevelController.CurrentLevel == null || _pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 8)
                {
                    BuyShieldRequest(true);
                    return;
                }
            }

            // An unaffordable cost opens the NotEnoughChi popup, and no request is sent.
            if (_pouSmash.UserData.CheckCostIsAffordable(costOfShield))
            {
                BuyShieldRequest(false);
            }
            else
            {
                Nav.Popup.Open(ContentType.NotEnoughChi);
            }
        }

        private void BuyShieldRequest(bool isVideoWatched)
        {
            if (_isProcessContinue)
                return;
            _isProcessContinue = true;

            // Listeners hear the start before the request goes out.
            FirePurchaseShieldStarted(ShieldType);
#pragma warning disable CS0618
            LogicRequestHelper.BuyShield((int)_selectedEpisodeType, ShieldType, isVideoWatched, OnBuyShieldRequestFinished);
#pragma warning restore CS0618
        }

        private void OnBuyShieldRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            Debug.Log("OnBuyShieldRequestFinished response Code:" + (response == null ? "no response" : response.StatusCode.ToString()));

            // A missing response and any status other than 200 both count as failure and change no
            // local data.
            if (response != null && response.StatusCode == 200)
            {
                var jsonReader = new LitJson.JsonReader(response.DataAsText);
                var responseData = LitJson.JsonMapper.ToObject<ShieldResponseData>(jsonReader);

                _pouSmash.UserData.UserCurrency = responseData.userCurrency;
                // The chi deducted is the cost of the episode and shield type named in the server
                // reply, not of this view's own selection.
                _pouSmash.ChiEnergyController.DecreaseChiEnergy(_pouSmash.EpisodeShields[responseData.ownedShield.episodeId].EpisodeShieldsDictionary[responseData.ownedShield.shield.shieldType].Cost);
                _pouSmash.ChiEnergyController.UpdateChiEnergyText();
                // Inserts the shield for its episode or replaces the stored one, so each episode
                // holds at most one shield.
                if (!_pouSmash.UserData.UserShields.ContainsKey(responseData.ownedShield.episodeId))
                {
                    _pouSmash.UserData.UserShields.Add(responseData.ownedShield.episodeId, new Assets.Scripts.DTOs.ShieldData.UserShields(responseData.ownedShield));
                }
                else
                {
                    _pouSmash.UserData.UserShields[responseData.ownedShield.episodeId] = new Assets.Scripts.DTOs.ShieldData.UserShields(responseData.ownedShield);
                }

                FirePurchaseShieldCompleted(true, ShieldType);
            }
            else
            {
                FirePurchaseShieldCompleted(false, ShieldType);
            }

            // Cleared after either outcome so the next purchase can start.
            _isProcessContinue = false;
        }

        public void BuyShieldWithAd()
        {
            // In the BuyGoldenChakra step no ad is shown, and the request goes out directly as
            // video-watched.
            if (_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.BuyGoldenChakra)
            {
                BuyShieldRequest(true);
                return;
            }

            if (_pouSmash.UserData.DoesUserHaveShield() && _pouSmash.UserData.UserShields.ContainsKey((int)_selectedEpisodeType))
            {
                var currentEpisodeShield = _pouSmash.UserData.UserShields[(int)_selectedEpisodeType].Shield;
                if (currentEpisodeShield.ShieldType > ShieldType)
                {
                    Nav.Popup.Open(new ErrorPopupParams(ScriptLocalization.Common_Shield_BetterShieldAlreadyOwned, ErrorCodes.UserAlreadyHasShield), true);
                    return;
                }
                if (currentEpisodeShield.ShieldType == ShieldType)
                {
                    Nav.Popup.Open(new ErrorPopupParams(ScriptLocalization.Common_Shield_AlreadyOwned, ErrorCodes.UserAlreadyHasShield), true);
                    return;
                }
            }

            // The flag stays set until the ad reports that it started.
            _isProcessContinue = true;
            _pouSmash.GalriTroController.AdStarted += GalriTroController_RewardedVideoAdStarted;
            _pouSmash.GalriTroController.ShowAd(AdTypes.RewardedVideo, CBLocation.LevelStart, AdSource.FreeShopPanel);
        }

        private void GalriTroController_RewardedVideoAdStarted(AdTypes adType, bool isSuccessful,
            MediationTypes mediationType)
        {
            // Only rewarded video starts count. The handler unsubscribes itself on the first one
            // and listens for the reward and the end of the ad only if the start succeeded.
            if (adType != AdTypes.RewardedVideo)
                return;
            Debug.LogWarning("GalriTroController_RewardedVideoAdStarted > " + isSuccessful);

            if (ButtonBuyShieldWithAd != null)
            {
                // The button stays off until the view is enabled again, whether or not the ad
                // started.
                ButtonBuyShieldWithAd.interactable = false;
            }

            _isProcessContinue = false;

            _pouSmash.GalriTroController.AdStarted -= GalriTroController_RewardedVideoAdStarted;

            if (!isSuccessful) return;

            _pouSmash.GalriTroController.VirtualCurrencyTaken += GalriTroController_VirtualCurrencyTaken;
            _pouSmash.GalriTroController.AdFinished += GalriTroController_RewardedVideoAdFinished;
        }

        private void GalriTroController_VirtualCurrencyTaken(bool isSuccessful, MediationTypes mediationType)
        {
            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;

            _isVideoWatched = isSuccessful;
        }

        private void GalriTroController_RewardedVideoAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo)
                return;

            // Both ad listeners are removed here, even if the reward callback never arrived.
            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
            _pouSmash.GalriTroController.AdFinished -= GalriTroController_RewardedVideoAdFinished;

            if (!_isVideoWatched) return;

            // Cleared before the call because BuyShieldRequest returns early while the flag is
            // set.
            _isProcessContinue = false;
            BuyShieldRequest(true);
        }

        public void SetOwnerShipSign(bool isActive)
        {
            OwnershipSign.enabled = isActive;
        }

        private void FirePurchaseShieldStarted(int shieldType)
        {
            if (PurchaseShieldStarted != null)
            {
                PurchaseShieldStarted(shieldType);
            }
        }

        private void FirePurchaseShieldCompleted(bool isSuccessful, int shieldType)
        {
            if (PurchaseShieldCompleted != null)
            {
                PurchaseShieldCompleted(isSuccessful, shieldType);
            }
        }
    }

    /// <summary>
    /// Shape of the buy-shield reply read by LitJson; its field names must match the JSON keys.
    /// </summary>
    public class ShieldResponseData : DTOs.BaseDTO
    {
        public UserShieldsDto ownedShield;
        public DTOs.UserCurrency userCurrency;
    }
}
