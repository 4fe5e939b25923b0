/*
 * Results popup shown at the end of a survival run. Open plays the cloud animation, then after a
 * delay shows either the new-record panel or the score panel with the chi rewards. A rewarded
 * video can raise the displayed total. Each exit button first passes through ShowAdOperations,
 * which may show an interstitial. Only after that does it claim the waiting rewards, sending the
 * watched-video flag, and navigate. Ad and share results arrive through events that each handler
 * adds for itself and removes once its own ad type or share type arrives.
 */
using System;
using Assets.Raldadex.GalriTro;
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using I2.Loc;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

public class SurvivalEndingPopupView : PopupView
{
    [Header("Survival Variables")]
    public Animator CloudAnimator;
    public GameObject NewRecordPanel;
    public GameObject ScorePanel;

    public Text NewRecord_ChiRewardText;
    public Text NewRecord_ScoreText;
    public Text Score_ChiRewardText;
    public Text Score_ScoreText;

    public Text RecordChiRewardEnemiesText;
    public Text RecordBonusChiAmountText;
    public Text ChiReweardEnemiesText;
    public Text BonusChiAmountText;
    public Text NewRecord_ChiRewardFromEnemiesAmount;
    public Text NewRecord_ChiRewardFromBonusAmount;

    public Text Button1Text;
    public Text Button2Text;

    public Text ChiRewardFromEnemiesAmount;
    public Text ChiRewardFromBonusAmount;

    private int _currentChiRewardFromEnemies;
    private int _currentChiRewardFromBonus;

    private GameObject _openedPanel;

    public Button MainMenuButton;
    public Button ButtonFacebookShare;
    public Button ButtonWatchAd;
    public Button ButtonWatchAdNewRecord;

    public AudioClip HighScoreAudioClip;
    public AudioSource SurvivalAudioSource;

    private bool _isVideoWatched;

    private int ExtraChiAmount = 0;
    private int TotalChiAmount = 0;

    private Action _actionToInvokeAfterClaimRewards;
    /// <summary>
    /// Holds the continuation for ShowAdOperations. It is run and cleared when no interstitial can
    /// be shown, when the interstitial fails to start, or when it finishes.
    /// </summary>
    private Action _actionToInvokeAfterAd;

    protected override void Open(NavParams navParams)
    {
        // The label's format argument is one plus the reward multiplier. For example, a multiplier
        // of 1 yields "2", matching the doubled total computed after the video.
        Button1Text.text = string.Format((LocalizationManager.GetTranslation("Game_Victory_WinDoubleChi", true, 0, true, false, null, null).ToUpper(PouSmash.UserCultereInfo)), (1 + _pouSmash.Config.watchVideoRewardMultiplier).ToString());
        Button2Text.text = string.Format((LocalizationManager.GetTranslation("Game_Victory_WinDoubleChi", true, 0, true, false, null, null).ToUpper(PouSmash.UserCultereInfo)), (1 + _pouSmash.Config.watchVideoRewardMultiplier).ToString());

        // The exit handlers disable this button and Close hides it, so each Open has to show it
        // and enable it again.
        MainMenuButton.gameObject.SetActive(true);
        MainMenuButton.interactable = true;

        base.Open(navParams);

        if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
        {
            SurvivalAudioSource.clip = HighScoreAudioClip;
            SurvivalAudioSource.Play();
        }

        ExtraChiAmount = 0;
        TotalChiAmount = 0;
        _isVideoWatched = false;
        // Both reward parts and the score are read now, before the delayed panel opening, and are
        // kept in fields for later display and arithmetic.
        _currentChiRewardFromEnemies = _pouSmash.FinishSurvivalData.survivalRewards.userRewards.chiEnergyReward.starChiEnergyReward;
        var score = PouSmash.Instance.GamePanelView.SurvivalManager.Score;
        _currentChiRewardFromBonus = _pouSmash.FinishSurvivalData.survivalRewards.userRewards.chiEnergyReward.extraChiEnergyReward;

        // _openedPanel is chosen right away, so Close can animate the correct panel even if it
        // runs before the delayed callback opens that panel.
        _openedPanel = _pouSmash.GamePanelView.SurvivalManager.IsHighScore ? NewRecordPanel : ScorePanel;
        MELRETRACoroutineController.DoAfterFixedUpdate(PlayCloudAnimation);
        MELRETRACoroutineController.DoAfterGivenTime(1.35f, () =>
        {
            if (_pouSmash.GamePanelView.SurvivalManager.IsHighScore)
            {
                ButtonWatchAdNewRecord.interactable = true;
                ButtonFacebookShare.gameObject.SetActive(!string.IsNullOrEmpty(_pouSmash.UserData.PlatformUserId));
                OpenNewRecordPanel(score, _currentChiRewardFromEnemies, _currentChiRewardFromBonus);
            }
            else
            {
                ButtonWatchAd.interactable = true;
                OpenScorePanel(score, _currentChiRewardFromEnemies, _currentChiRewardFromBonus);
            }
        });

    }

    protected override void Close()
    {
        // The panel shrinks to 0.45 scale over 0.25 seconds with easeInBack. It is then reset to
        // full scale and hidden, so the next Open starts from normal size. The cloud Close trigger
        // follows 0.1 seconds later.
        LeanTween.scale(_openedPanel, Vector3.one * 0.45f, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            _openedPanel.transform.localScale = Vector3.one;
            _openedPanel.SetActive(false);

            MELRETRACoroutineController.DoAfterGivenTime(0.1f, () =>
            {
                CloudAnimator.SetTrigger("Close");
            });
        });

        // The popup's own close waits 2.5 seconds, leaving time for the panel shrink and the cloud
        // closing animation.
        MELRETRACoroutineController.DoAfterGivenTime(2.5f, () =>
        {
            base.Close();
        });

        MainMenuButton.gameObject.SetActive(false);
    }

    private void OpenNewRecordPanel(int score, int chiAmount, int fromBonus)
    {
        _openedPanel = NewRecordPanel;

        ScorePanel.SetActive(false);
        NewRecordPanel.SetActive(true);

        // The total is the enemy chi plus the bonus chi, for example 12 + 8 = 20, shown as "x20".
        // The video reward builds on this total.
        TotalChiAmount = chiAmount + fromBonus;
        NewRecord_ChiRewardFromEnemiesAmount.text = "x" + chiAmount;
        NewRecord_ChiRewardFromBonusAmount.text = "x" + fromBonus;
        NewRecord_ChiRewardText.text =  "x" + (chiAmount + fromBonus);
        NewRecord_ScoreText.text = (LocalizationManager.GetTranslation("Common_Survival_Score", true, 0, true, false, null, null)).ToUpper(PouSmash.UserCultereInfo) + ": " + score;
    }

    private void OpenScorePanel(int score, int chiAmount, int fromBonus)
    {
        _openedPanel = ScorePanel;

        NewRecordPanel.SetActive(false);
        ScorePanel.SetActive(true);

        ChiRewardFromEnemiesAmount.text = "x" + chiAmount;
        ChiRewardFromBonusAmount.text = "x" + fromBonus;
        TotalChiAmount = chiAmount + fromBonus;
        Score_ChiRewardText.text =  "x" + (chiAmount + fromBonus);
        Score_ScoreText.text = (LocalizationManager.GetTranslation("Common_Survival_Score", true, 0, true, false, null, null)).ToUpper(PouSmash.UserCultereInfo) + ": " + score;
    }

    private void PlayCloudAnimation()
    {
        // The animator is forced back to the Empty state, and the Play trigger is set in a later
        // step, so the cloud animation restarts from the beginning on every Open.
        if (!CloudAnimator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
        {
            CloudAnimator.Play("Empty");
        }

        MELRETRACoroutineController.DoAfterFixedUpdate(() =>
        {
            CloudAnimator.SetTrigger("Play");
        });
    }

    private void ResetCloudAnimation()
    {
        CloudAnimator.Play("Empty");
        NewRecordPanel.gameObject.SetActive(false);
        ScorePanel.gameObject.SetActive(false);
        NewRecordPanel.transform.localScale = Vector3.one;
        ScorePanel.transform.localScale = Vector3.one;
    }

    public void OnRestartButtonClick()
    {
        // Disabling the button first keeps a second press from starting another ad and claim chain
        // while this one is still pending.
        MainMenuButton.interactable = false;

        ShowAdOperations(() =>
        {
            // The claim goes out only after any interstitial has run, and it carries whether a
            // rewarded video was completed.
            LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);

            Nav.Popup.CloseAndDo(() =>
            {
                PouSmash.Instance.GamePanelView.StartGame(false);
            });
        });
    }

    public void OnReturnMainMenuButtonClick()
    {
        MainMenuButton.interactable = false;

        ShowAdOperations(() =>
        {
            LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);

            Nav.Popup.CloseAndDo(() =>
            {
                Nav.Panel.ChangePanel(ContentType.MenuPanel);
            });
        });
    }

    public void OnReturnWorldButtonCLick()
    {
        MainMenuButton.interactable = false;

        ShowAdOperations(() =>
        {
            LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);

            // This exit skips this class's animated Close. The cloud and panels are reset at once,
            // and base.Close runs inside the transition animation's callback.
            _pouSmash.TransitionAnimationController.PlayAnimation(0f, () =>
            {
                ResetCloudAnimation();
                // The handler is attached before base.Close. It only switches to the menu panel
                // when a Closed event names the survival ending popup.
                Nav.Popup.Closed += PopupOnClosed;
                base.Close();
            }, false);
        });
    }

    public void OnLeaderboardButtonClick()
    {
        // The parameter tells the leaderboard whether the new-record panel is showing. The Closed
        // handler added next only removes itself when the leaderboard closes.
        Nav.Popup.OpenPopup(new LeaderboardScreenParams(NewRecordPanel.activeSelf));
        Nav.Popup.Closed += LeaderboardPopup_OnClosed;
    }

    private void LeaderboardPopup_OnClosed(ContentType contentType)
    {
        if (contentType != ContentType.LeaderboardPopup)
            return;

        Nav.Popup.Closed -= LeaderboardPopup_OnClosed;
    }

    private void PopupOnClosed(ContentType contentType)
    {
        if (contentType != ContentType.SurvivalEndingPopup)
            return;

        Nav.Popup.Closed -= PopupOnClosed;
        Nav.Panel.ChangePanel(ContentType.MenuPanel);
    }

    /// <summary>
    /// Added only when claiming fails. Once the menu panel opens, it removes itself and shows the
    /// episode map.
    /// </summary>
    private void OnWorldMapOpened(ContentType contentType)
    {
        if (contentType != ContentType.MenuPanel)
            return;

        Nav.Panel.Opened -= OnWorldMapOpened;
        _pouSmash.MapPanelView.ShowEpisodeMap();
    }

    #region RewardedVideoAd

    public void OnWatchAdButtonClick()
    {
        // The started handler is added before ShowAd is called so it is in place for the AdStarted
        // event of this request.
        _pouSmash.GalriTroController.AdStarted += GalriTroController_RewardedVideoAdStarted;
        _pouSmash.GalriTroController.ShowAd(AdTypes.RewardedVideo, ChartboostSDK.CBLocation.LevelComplete, AdSource.Survival);
    }

    void GalriTroController_RewardedVideoAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
    {
        if (adType != AdTypes.RewardedVideo)
            return;

        _pouSmash.GalriTroController.AdStarted -= GalriTroController_RewardedVideoAdStarted;

        if (!isSuccessful)
            return;

        // The currency and finished handlers are added only after a successful start. A failed
        // start leaves no handlers behind and grants nothing.
        _pouSmash.GalriTroController.VirtualCurrencyTaken += GalriTroController_VirtualCurrencyTaken;

        _pouSmash.GalriTroController.AdFinished += GalriTroController_RewardedVideoAdFinished;
    }

    void GalriTroController_VirtualCurrencyTaken(bool isSuccessful, MediationTypes mediationType)
    {
        _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;

        _isVideoWatched = isSuccessful;
    }

    void GalriTroController_RewardedVideoAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
    {
        if (adType != AdTypes.RewardedVideo)
            return;

        // The currency handler is removed here as well, in case the currency event never arrived.
        _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
        _pouSmash.GalriTroController.AdFinished -= GalriTroController_RewardedVideoAdFinished;

        // The reward applies only when the ad finished successfully and the currency event
        // reported success.
        if (!isSuccessful || !_isVideoWatched)
            return;

        ExtraChiAmount = (int)(TotalChiAmount * (float)_pouSmash.Config.watchVideoRewardMultiplier);
        // The total grows by the rounded-up product of the total and the multiplier. For example,
        // 25 chi with a 0.5 multiplier adds 13, giving 38. With a multiplier of 1, 20 becomes 40.
        // The new labels drop the "x" prefix.
        TotalChiAmount += Mathf.CeilToInt(TotalChiAmount * (float)_pouSmash.Config.watchVideoRewardMultiplier);

        NewRecord_ChiRewardText.text = Mathf.Ceil(TotalChiAmount).ToString();
        Score_ChiRewardText.text = Mathf.Ceil(TotalChiAmount).ToString();

        // Only the watch button on the visible panel is disabled, so the video reward can be taken
        // once per Open.
        if (_pouSmash.GamePanelView.SurvivalManager.IsHighScore)
        {
            ButtonWatchAdNewRecord.interactable = false;
        }
        else
        {
            ButtonWatchAd.interactable = false;
        }
    }

    #endregion

    #region Request Finish

    void OnClaimWaitingUserRewardsRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
    {
        if (response != null && response.StatusCode == 200)
        {
            var responseJsonParserReader = new JsonReader(response.DataAsText);
            var dto = JsonMapper.ToObject<UseEnergyDTO>(responseJsonParserReader);

            // The difference is taken before the local currency is replaced. For example, a local
            // 100 and a server 160 give 60, which is then added locally.
            var currentChiAmount = dto.userCurrency.chiEnergy - _pouSmash.UserData.UserCurrency.chiEnergy;
            _pouSmash.UserData.UserCurrency = dto.userCurrency;

            _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(currentChiAmount, false, true);

            if (_actionToInvokeAfterClaimRewards != null)
            {
                _actionToInvokeAfterClaimRewards();
            }
        }
        else
        {
            Debug.LogError("OnClaimWaitingUserRewardsRequestFinished SURVIVAL FAILED !!!!!");
            // The Opened handler is attached before the panel change so it is in place for the
            // menu panel's Opened event.
            Nav.Panel.Opened += OnWorldMapOpened;
            Nav.Panel.ChangePanel(ContentType.MenuPanel);
        }

        _actionToInvokeAfterClaimRewards = null;
    }

    #endregion

    #region Ad

    /// <summary>
    /// An interstitial is shown only when the survival ad requirements pass and at least one
    /// provider has one ready. Otherwise the continuation runs at once. When the continuation is
    /// null and no ad is shown, nothing happens.
    /// </summary>
    public void ShowAdOperations(Action actionToInvoke = null)
    {
        _actionToInvokeAfterAd = actionToInvoke;

        var hasChartBoostInterstitialAd = _pouSmash.GalriTroController.HasInterstitial(ChartboostSDK.CBLocation.LevelComplete);
        var hasUnityAdsInterstitialAd = _pouSmash.GalriTroController.HasInterstitial(UnityAdsPlacements.video);

        if (_pouSmash.GalriTroController.CheckSurvivalAdRequirements(AdTypes.Interstitials)
           && (hasChartBoostInterstitialAd || hasUnityAdsInterstitialAd))
        {
            _pouSmash.GalriTroController.AdStarted += GalriTroController_InsterstitalAdStarted;

            // When both providers have an interstitial ready, the LevelComplete location is used
            // first.
            if (hasChartBoostInterstitialAd)
            {
                _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, ChartboostSDK.CBLocation.LevelComplete, AdSource.Survival);
            }
            else
            {
                _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, UnityAdsPlacements.video, AdSource.Survival);
            }
        }
        else if (_actionToInvokeAfterAd != null)
        {
            _actionToInvokeAfterAd();
            _actionToInvokeAfterAd = null;
        }
    }

    void GalriTroController_InsterstitalAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
    {
        if (adType != AdTypes.Interstitials)
            return;

        _pouSmash.GalriTroController.AdStarted -= GalriTroController_InsterstitalAdStarted;

        // If the interstitial fails to start, the continuation runs at once, so the player can
        // still leave the popup.
        if (!isSuccessful)
        {
            if (_actionToInvokeAfterAd != null)
            {
                _actionToInvokeAfterAd();
                _actionToInvokeAfterAd = null;
            }

            return;
        }

        _pouSmash.GalriTroController.AdFinished += GalriTroController_InsterstitalAdFinished;
    }

    void GalriTroController_InsterstitalAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
    {
        if (adType != AdTypes.Interstitials)
            return;

        _pouSmash.GalriTroController.AdFinished -= GalriTroController_InsterstitalAdFinished;

        // The continuation runs whether or not the finished ad reports success.
        if (_actionToInvokeAfterAd != null)
        {
            _actionToInvokeAfterAd();
            _actionToInvokeAfterAd = null;
        }
    }

    #endregion

    #region Facebook

    public void OnFacebookShareButtonClicked()
    {
        // The shared page's address is built from the configured Open Graph root URL followed by a
        // fixed page name.
        var levelTitleUri = new Uri(string.Format("{0}/og_gamevictory_survival_newRecord.html", _pouSmash.Config.openGraphShareRootUrl));
        _pouSmash.SocialController.FacebookShareStarted += SocialController_FacebookShareStarted;
        _pouSmash.SocialController.ShareOnWall(levelTitleUri, string.Empty, string.Empty);
    }

    private void SocialController_FacebookShareStarted(bool isSuccessful, FacebookShareTypes facebookShareType)
    {
        if (facebookShareType != FacebookShareTypes.OnWall)
            return;

        _pouSmash.SocialController.FacebookShareStarted -= SocialController_FacebookShareStarted;

        // The share button is hidden once the wall share has started, whether or not it succeeded,
        // so it can be used once per Open.
        ButtonFacebookShare.gameObject.SetActive(false);
    }

    #endregion
}
