/*
 * Shows the defeat screen after a lost level and offers four ways out: pay chi, watch a rewarded
 * video, restart, or go back to the map. Open sets the cost and layout for the current death count
 * and plays the cloud animation. A delayed chain then runs an optional spell purchase popup, then
 * achievements, then OpenGameOverPopup, which starts a countdown slider. When the countdown ends
 * or a continue is bought, the continue options shrink away and a promotion shows. Chi and video
 * continues run a countdown UI that closes the popup and resumes the game.
 * _stopTimeCounterCoroutine pauses the countdown while other popups, ads or requests are pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Raldadex.GalriTro;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using ChartboostSDK;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    /// <summary>
    /// Overrides Open and Close from PopupView. Every event handler below unsubscribes itself once
    /// it has handled its own content or ad type.
    /// </summary>
    public class GameOverPopupView : PopupView
    {
        [Header("Failed Variables")]
        public RectTransform FailedPanel;
        [SerializeField] public Animator CloudAnimator;
        public GameObject ResumeableUI;
        /// <summary>
        /// Hidden on enable. It appears once the countdown drops below 85%, or at once when no
        /// continues are left.
        /// </summary>
        public GameObject ButtonsContainerObject; //This is for restart and go back to world screen
        /// <summary>
        /// Filled with the chi continue price, shown as "x" followed by
        /// StringUtils.ConvertToDottedNumber of the cost.
        /// </summary>
        public Text ChiAmountToContinue;
        public Button WorldButton;
        public Button WatchAdToContinueButton;
        public GameObject UIElements;
        public GameObject VideoPanel;
        public GameObject ChiPanel;
        public GameObject OrTextObject;
        public GameObject PromotionPanel;
        public GameObject CountDownUI;
        public AudioClip DefeatAudioClip;
        /// <summary>
        /// OpenPromotionObject leaves exactly one of these active and avoids repeating the previous
        /// pick.
        /// </summary>
        public List<GameObject> PromotionObjects;
        /// <summary>
        /// Counts down from TempConstants.FAILEDSCREEN_VIDEOTIME by 0.05 per 0.05 second wait;
        /// reaching zero ends the continue offer.
        /// </summary>
        public Slider TimeCounterSlider;

        /// <summary>
        /// -1 means nothing has been shown yet, so the first pick may be any index.
        /// </summary>
        private int _lastOpenedPromotionObjectIndex = -1;

        private NavParams _currentNavParams;
        private Coroutine _timeCounterCoroutine;
        private Coroutine _panelAnimationCoroutine;
        /// <summary>
        /// Set by the first ReorganizeGameOverPanel call. That call records the start sizes and
        /// scales; later calls restore them before adjusting the layout.
        /// </summary>
        private bool _isInitiliazed;
        /// <summary>
        /// Chi price to continue. It is only updated while the death count is within the
        /// PayAndContinueAmounts row, otherwise it keeps its previous value.
        /// </summary>
        private int _resumeByChiCost;
        /// <summary>
        /// Pause flag polled by TimeCounterCoroutine; the countdown idles while it is true.
        /// </summary>
        private bool _stopTimeCounterCoroutine;
        private bool _shouldOpenSpellPurchasePopup;
        /// <summary>
        /// These start values let each later opening undo the scale tweens and height reductions of
        /// the previous one.
        /// </summary>
        private Vector2 _failedPanelStartSize;
        private Vector3 _timeCounterSliderStartScale;
        private Vector3 _chiPanelStartScale;
        private Vector3 _videoPanelStartScale;
        private Vector3 _orTextStartScale;
        /// <summary>
        /// Height removed from FailedPanel when the continue options go away, either animated by
        /// PanelAnimationCoroutine or at once when no continues remain.
        /// </summary>
        private float _panelHeightDecreaseAmount = 200f;
        /// <summary>
        /// Becomes false once the death count passes the cost table; then no countdown is started.
        /// </summary>
        private bool _canContinueToSameLevel = true;
        /// <summary>
        /// Action deferred until an interstitial ends, fails to start or is not shown. It is
        /// cleared after running so it fires once.
        /// </summary>
        private Action _actionToInvokeAfterAd;

        public bool IsVideoWatched = false;
        /// <summary>
        /// Level id for which a rewarded video reported currency taken. GetIsVideoWatched compares
        /// it with the current level before granting a continue; it is 0 until the first reward.
        /// </summary>
        [HideInInspector] public int LastVideoWatchedLevel = 0;

        #region MonoBehaviors
        /// <summary>
        /// Hides the restart and world buttons until the countdown reveals them, and stops any
        /// leftover height animation from a previous opening.
        /// </summary>
        private void OnEnable()
        {
            ButtonsContainerObject.SetActive(false);

            if (_panelAnimationCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_panelAnimationCoroutine);
                _panelAnimationCoroutine = null;
            }
        }

        /// <summary>
        /// Re-enables multiple presses, which OpenGameOverPopup turned off, and stops the countdown
        /// so it does not keep running while hidden.
        /// </summary>
        private void OnDisable()
        {
            CreaButton.EnableMultiplePress(true);
            PromotionPanel.SetActive(false);

            if (_timeCounterCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_timeCounterCoroutine);
                _timeCounterCoroutine = null;
            }
        }
        #endregion

        /// <summary>
        /// ReorganizeGameOverPanel runs before the delayed chain, so _resumeByChiCost and the
        /// layout are ready when OpenGameOverPopup reads them.
        /// </summary>
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            _currentNavParams = navParams;
            WatchAdToContinueButton.interactable = true;
            
            // Sets the inherited opening clip to the defeat effect for this opening.
            OpeningAudioClip = _pouSmash.AudioController.GetInGameEffectAudioClip(AudioClipTypes.DefeatScreen);
            _pouSmash.GamePanelView.DestroyAllChildrenOnEnemySpawnContainer();
            ReorganizeGameOverPanel();
            // The clouds start after a fixed update, and the popup chain starts 1.35 seconds
            // later.
            MELRETRACoroutineController.DoAfterFixedUpdate(PlayCloudAnimation);
            MELRETRACoroutineController.DoAfterGivenTime(1.35f, CheckSpellPurchasePopup);
        }

        /// <summary>
        /// Shrinks the panel to 45% over 0.25 seconds, then hides it and restores its scale. After
        /// a further 0.1 seconds it triggers the cloud "Close", with sound only when effects are
        /// on.
        /// </summary>
        protected override void Close()
        {
            CreaButton.EnableMultiplePress(true);

            WorldButton.gameObject.SetActive(false);

            LeanTween.scale(FailedPanel.gameObject, Vector3.one * 0.45f, 0.25f).setEase(LeanTweenType.easeInCubic).setOnComplete(
                () => 
                {  
                    CountDownUI.SetActive(false);
                    // Scale is restored while hidden, so the next open starts at full size.
                    FailedPanel.transform.localScale = Vector3.one;
                    FailedPanel.gameObject.SetActive(false);

                    MELRETRACoroutineController.DoAfterGivenTime(0.1f, () =>
                    {
                        CloudAnimator.SetTrigger("Close");

                        if (PouSmash.Instance.AudioController.GetEffectStatus() == EffectStatus.On)
                        {
                            _pouSmash.AudioController.PlayInGameAudio(AudioClipTypes.DefeatCloudOpen);
                        }
                    });
                });

            // base.Close is reached two ways: through GamePanel_OnClosed when the game panel
            // closes, and through the 2.5 second delayed call below.
            Nav.Panel.Closed += GamePanel_OnClosed;

            MELRETRACoroutineController.DoAfterGivenTime(2.5f, () =>
                {
                    base.Close();
                });
        }

        /// <summary>
        /// Reacts only to the game panel closing and unsubscribes at once, so it runs a single time
        /// per subscription.
        /// </summary>
        private void GamePanel_OnClosed(ContentType contentType)
        {
            if (contentType != ContentType.GamePanel) return;

            Nav.Panel.Closed -= GamePanel_OnClosed;

            ResetCloudAnimation();
            base.Close();
        }

        /// <summary>
        /// Last step of the popup chain. The countdown starts after 1 second, and only if
        /// continuing is allowed; enemies are cleared after 1.25 seconds.
        /// </summary>
        private void OpenGameOverPopup()
        {
            // Blocks multiple presses while the panel is up; Close and OnDisable turn them back
            // on.
            CreaButton.EnableMultiplePress(false);

            if (PouSmash.Instance.AudioController.GetEffectStatus() == EffectStatus.On)
            {
                _pouSmash.AudioController.PlayAudio(OpeningAudioSource, DefeatAudioClip);
            }

            FailedPanel.gameObject.SetActive(true);
            WorldButton.gameObject.SetActive(true);
            PlayOpeningAudio(2.5f,0.6f,0.3f);
            ChiAmountToContinue.text = "x" + StringUtils.ConvertToDottedNumber(_resumeByChiCost);
            ResumeableUI.SetActive(true);
            CountDownUI.SetActive(false);
            // Slider starts full, so TimeCounterCoroutine counts the whole time down to zero.
            TimeCounterSlider.maxValue = TempConstants.FAILEDSCREEN_VIDEOTIME;
            TimeCounterSlider.value = TempConstants.FAILEDSCREEN_VIDEOTIME;

            MELRETRACoroutineController.DoAfterGivenTime(1f, () =>
            {
                if (_canContinueToSameLevel)
                {
                    _timeCounterCoroutine = MELRETRACoroutineController.StartChildCoroutine(TimeCounterCoroutine());
                }
            });

            MELRETRACoroutineController.DoAfterGivenTime(1.25f, () =>
            {
                // Runs after the failed panel has been shown for 1.25 seconds.
                PouSmash.Instance.GamePanelView.ClearAllEnemiesCurrentlyOnLevel();

                // Open stone boss initial forming object.
                if (PouSmash.Instance.LevelController.CurrentLevel.id == 120 &&
                    !PouSmash.Instance.SpecialObjectsController.StoneBossInitialFormingSpriteObject.gameObject.activeSelf)
                {
                    PouSmash.Instance.SpecialObjectsController.StoneBossInitialFormingSpriteObject.gameObject.SetActive(true);
                }
                else
                {
                    // Also reached on level 120 when the object is already active, so in that case
                    // it is switched off.
                    PouSmash.Instance.SpecialObjectsController.StoneBossInitialFormingSpriteObject.gameObject.SetActive(false);
                }              
            });
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so indexes run from 0 to Count
        /// - 1. After the first pick it redraws until the index differs from the last one: with
        /// three objects and a last pick of 1, only 0 or 2 is kept.
        /// </summary>
        private void OpenPromotionObject()
        {
            PromotionPanel.SetActive(true);
            
            int indexToOpen = 0;

            if (_lastOpenedPromotionObjectIndex == -1)
            {
                indexToOpen = UnityEngine.Random.Range(0, PromotionObjects.Count);
            }
            else
            {
                indexToOpen = UnityEngine.Random.Range(0, PromotionObjects.Count);

                while (indexToOpen == _lastOpenedPromotionObjectIndex)
                {
                    indexToOpen = UnityEngine.Random.Range(0, PromotionObjects.Count);
                }
            }

            for (int i = 0; i < PromotionObjects.Count; i++)
            {
                if (i == indexToOpen) PromotionObjects[i].SetActive(true);
                else PromotionObjects[i].SetActive(false);
            }

            _lastOpenedPromotionObjectIndex = indexToOpen;
        }

        /// <summary>
        /// Called on every Open. The death counter is incremented first, so the first death reads
        /// cost index 0. With a three-entry row, deaths 1 to 3 are priced and the fourth turns
        /// continuing off.
        /// </summary>
        private void ReorganizeGameOverPanel()
        {
            _stopTimeCounterCoroutine = false;
            _pouSmash.LevelController.DeadCountInSameLevel++;

            TimeCounterSlider.value = TempConstants.FAILEDSCREEN_VIDEOTIME;

            // Bonus levels read the cost row of EpisodeController.CurrentEpisode; other levels
            // read the row of LevelController.Episode.
            if (_pouSmash.LevelController.IsBonusLevel())
            {
                if (_pouSmash.LevelController.DeadCountInSameLevel <= _pouSmash.PayAndContinueAmounts[_pouSmash.EpisodeController.CurrentEpisode].Length)
                {
                    _resumeByChiCost = _pouSmash.PayAndContinueAmounts[_pouSmash.EpisodeController.CurrentEpisode][_pouSmash.LevelController.DeadCountInSameLevel - 1].cost;
                }
            }
            else
            {
                if (_pouSmash.LevelController.DeadCountInSameLevel <= _pouSmash.PayAndContinueAmounts[_pouSmash.LevelController.Episode].Length)
                {
                    _resumeByChiCost = _pouSmash.PayAndContinueAmounts[_pouSmash.LevelController.Episode][_pouSmash.LevelController.DeadCountInSameLevel - 1].cost;
                }
            }

            // On the very first call only the start layout is recorded, so panel visibility keeps
            // its scene setup and _canContinueToSameLevel keeps its value.
            if (!_isInitiliazed)
            {
                _isInitiliazed = true;
                _timeCounterSliderStartScale = TimeCounterSlider.transform.localScale;
                _failedPanelStartSize = FailedPanel.sizeDelta;
                _chiPanelStartScale = ChiPanel.transform.localScale;
                _videoPanelStartScale = VideoPanel.transform.localScale;
                _orTextStartScale = OrTextObject.transform.localScale;
            }
            else
            {
                FailedPanel.sizeDelta = _failedPanelStartSize;
                TimeCounterSlider.transform.localScale = _timeCounterSliderStartScale;
                ChiPanel.transform.localScale = _chiPanelStartScale;
                VideoPanel.transform.localScale = _videoPanelStartScale;
                OrTextObject.transform.localScale = _orTextStartScale;
                
                EpisodeTypes currentEpisode = _pouSmash.LevelController.Episode;

                if (_pouSmash.LevelController.DeadCountInSameLevel > _pouSmash.PayAndContinueAmounts[currentEpisode].Length)
                {
                    _canContinueToSameLevel = false;
                    VideoPanel.SetActive(false);
                    OrTextObject.SetActive(false);
                    ChiPanel.SetActive(false);

                    // The panel is shrunk directly, because no countdown starts and so
                    // PlayPanelAnimation is not reached that way. For example, a height of 600
                    // becomes 400.
                    float sizeY = FailedPanel.sizeDelta.y - _panelHeightDecreaseAmount;
                    FailedPanel.sizeDelta = new Vector2(FailedPanel.sizeDelta.x, sizeY);
                    ButtonsContainerObject.SetActive(true);
                }
                else
                {
                    _canContinueToSameLevel = true;
                    ChiPanel.SetActive(true);
                    // Video and the "or" text are offered only on the first two deaths; chi stays
                    // while costs remain. A third death with a three-entry row shows chi only.
                    VideoPanel.SetActive(_pouSmash.LevelController.DeadCountInSameLevel <= 2);
                    OrTextObject.SetActive(_pouSmash.LevelController.DeadCountInSameLevel <= 2);
                }

                // The slider is hidden whenever no continue is offered.
                TimeCounterSlider.gameObject.SetActive(_canContinueToSameLevel);
            }
        }

        /// <summary>
        /// First link of the chain. If the spell purchase popup opens, its close handler resumes
        /// the chain; otherwise it goes straight to achievements.
        /// </summary>
        private void CheckSpellPurchasePopup()
        {
            _shouldOpenSpellPurchasePopup = (_pouSmash.PurchaseController.ShouldOpenSingleSpellPurchasePopup());

            if (_shouldOpenSpellPurchasePopup)
            {
                Nav.Popup.OpenPopup(new SingleSpellPurchasePopupParams(_pouSmash.PurchaseController.GetSingleSpellPurchaseType()));
                Nav.Popup.Closed += SingleSpellPurchase_OnClosed;
            }
            else CheckAchievementPopup();
        }

        /// <summary>
        /// Other popups closing are ignored. Once the spell popup closes, the chain moves on to
        /// achievements.
        /// </summary>
        private void SingleSpellPurchase_OnClosed(ContentType contentType)
        {
            if (contentType != ContentType.SingleSpellPurchasePopup) return;

            Nav.Popup.Closed -= SingleSpellPurchase_OnClosed;
            CheckAchievementPopup();
        }

        /// <summary>
        /// Completed achievements unlock with false, and progress-only ones with true. Both pass
        /// OpenGameOverPopup as the follow-up, so the panel opens after them.
        /// </summary>
        private void CheckAchievementPopup()
        {
            if (_pouSmash.AchievementController.IsAchievementsCompletedInLevel())
            {
                _pouSmash.AchievementController.UnlockAchievementsCompletedInLevel(false, OpenGameOverPopup);
            }
            else if (_pouSmash.AchievementController.IsAchievementsProgressedInLevel())
            {
                _pouSmash.AchievementController.UnlockAchievementsCompletedInLevel(true, OpenGameOverPopup);
            }
            else OpenGameOverPopup();
        }

        #region Video Functions
        /// <summary>
        /// Each 0.05 second wait removes 0.05, so the slider value tracks seconds left. While
        /// paused it waits in 0.05 second steps without decrementing. If the time were 10, the
        /// buttons would appear once the value drops below 8.5, about 1.5 seconds in.
        /// </summary>
        private IEnumerator TimeCounterCoroutine()
        {
            while (TimeCounterSlider.value > 0)
            {
                while (_stopTimeCounterCoroutine)
                {
                    yield return new WaitForSeconds(0.05f);
                }

                yield return new WaitForSeconds(0.05f);
                TimeCounterSlider.value -= 0.05f;

                if (TimeCounterSlider.value < TempConstants.FAILEDSCREEN_VIDEOTIME * 0.85f && !ButtonsContainerObject.activeSelf)
                {
                    ButtonsContainerObject.SetActive(true);
                }
            }

            // Reaching zero collapses the continue options and shows a promotion.
            PlayPanelAnimation();

            // Clearing the handle tells OnDisable and the continue handlers that no countdown is
            // running.
            MELRETRACoroutineController.StopChildCoroutine(_timeCounterCoroutine);
            _timeCounterCoroutine = null;
        }

        /// <summary>
        /// The promotion appears at once. The slider scales to zero over 0.3 seconds; after that,
        /// chi, video and "or" scale to zero together while the panel height shrinks over 2
        /// seconds.
        /// </summary>
        private void PlayPanelAnimation()
        {
            OpenPromotionObject();

            LeanTween.scale(TimeCounterSlider.gameObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInCubic).setOnComplete(()=>
            {
                LeanTween.scale(ChiPanel, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInCubic);

                LeanTween.scale(VideoPanel, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInCubic);

                LeanTween.scale(OrTextObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInCubic);

                _panelAnimationCoroutine = MELRETRACoroutineController.StartChildCoroutine(PanelAnimationCoroutine(_panelHeightDecreaseAmount, 2f));
            });
        }

        /// <summary>
        /// Each step lerps from the current size with t = time / moveTime, so the height closes in
        /// faster than linearly. With 0.025 second steps and 2 seconds there are 80 steps, and t
        /// peaks at 0.9875, so the final height lands very close to the destination, for example
        /// near 400 from 600.
        /// </summary>
        private IEnumerator PanelAnimationCoroutine(float panelHeightDecreaseAmount, float moveTime)
        {
            float destinationHeight = FailedPanel.sizeDelta.y - panelHeightDecreaseAmount;

            float coroutineTimeStep = 0.025f;
            float time = 0f;

            while (time < moveTime)
            {
                FailedPanel.sizeDelta = Vector2.Lerp(FailedPanel.sizeDelta,
                    new Vector2(FailedPanel.sizeDelta.x, destinationHeight), time / moveTime);

                time += coroutineTimeStep;
                yield return new WaitForSeconds(coroutineTimeStep);
            }
            // Clears _panelAnimationCoroutine, stopping this coroutine through its own handle.
            ResetPanelAnimation();

            yield return null;
        }

        /// <summary>
        /// Does nothing when no height animation is tracked.
        /// </summary>
        private void ResetPanelAnimation()
        {
            if (_panelAnimationCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_panelAnimationCoroutine);
                _panelAnimationCoroutine = null;
            }
        }

        #endregion

        #region OnClick Events
        /// <summary>
        /// Resets deaths, then inside the transition closes this popup and switches to Menu.
        /// WorldMapPanel_OnOpened is subscribed before the switch, so it sees Menu open and shows
        /// the episode map.
        /// </summary>
        public void OnReturnMainMenu()
        {
            ResetPanelAnimation();

            _pouSmash.LevelController.DeadCountInSameLevel = 0;
            _pouSmash.TransitionAnimationController.PlayAnimation(0f, () =>
            {
                ResetCloudAnimation();

                Nav.Panel.Opened += WorldMapPanel_OnOpened;

                Nav.Popup.Close(ContentType.GameOverPopup);
                Nav.Panel.ChangePanel(ContentType.Menu);
            },
                false);
        }

        /// <summary>
        /// Same route to Menu, but it calls ShowEarthMap directly, and all of it waits until
        /// ShowAdOperations has handled any interstitial.
        /// </summary>
        public void OnWorldButtonClick()
        {
            ShowAdOperations(() =>
            {
                _pouSmash.LevelController.DeadCountInSameLevel = 0;
                _pouSmash.TransitionAnimationController.PlayAnimation(0f, () =>
                    {        
                        ResetCloudAnimation(); 

                        Nav.Popup.Close(ContentType.GameOverPopup);
                        Nav.Panel.ChangePanel(ContentType.Menu);
                        _pouSmash.MapPanelView.ShowEarthMap();
                    }, 
                    false);
            });
        }

        /// <summary>
        /// Pauses the countdown while the upgrade popup is open; UpgradePopup_OnClosed resumes it.
        /// </summary>
        public void OnUpgradeButtonClick()
        {
            _stopTimeCounterCoroutine = true;

            Nav.Popup.OpenPopup(ContentType.UpgradePopup);
            Nav.Popup.Closed += UpgradePopup_OnClosed;
        }       

        /// <summary>
        /// After any interstitial, resets deaths and any height animation, closes the popup, then
        /// restarts the level without the resume flag.
        /// </summary>
        public void OnRestartButtonClick()
        {
            ShowAdOperations(() =>
            {
                _pouSmash.LevelController.DeadCountInSameLevel = 0;
                ResetPanelAnimation();

                Nav.Popup.CloseAndDo(() =>
                {
                    ResetCloudAnimation();
                    PouSmash.Instance.GamePanelView.StartGame(false);                                       
                });
            });
        }       

        /// <summary>
        /// The countdown stays paused until the request or the not-enough popup resolves.
        /// </summary>
        public void OnResumeByUsingChi()
        {
            _stopTimeCounterCoroutine = true;

            if (!_pouSmash.UserData.CheckCostIsAffordable(_resumeByChiCost))
            {
                // Subscribed before opening, so the popup's close is not missed.
                Nav.Popup.Closed += NotEnoughChiPopup_OnClosed;
                Nav.Popup.Open(ContentType.NotEnoughChiPopup);
            }
            else
            {
                WorldButton.gameObject.SetActive(false);
                // The world button is hidden while the request is pending; a failed response shows
                // it again.
                LogicRequestHelper.UseChiEnergy(_resumeByChiCost, OnUseChiEnergyRequestFinished);
            }
        }

        /// <summary>
        /// Pauses the countdown and waits for AdStarted to report a rewarded video; the button
        /// stays interactable until then.
        /// </summary>
        public void OnWatchAdButtonClick()
        {
            _stopTimeCounterCoroutine = true;
            _pouSmash.GalriTroController.AdStarted += GalriTroController_RewardedVideoAdStarted;
            _pouSmash.GalriTroController.ShowAd(AdTypes.RewardedVideo, CBLocation.LevelComplete, AdSource.Unity);
           
        }
        #endregion

        #region Events
        /// <summary>
        /// A missing or non-200 response resumes the countdown and restores the world button, and
        /// no chi is deducted locally.
        /// </summary>
        private void OnUseChiEnergyRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response == null || response.StatusCode != 200)
            {
                _stopTimeCounterCoroutine = false;
                WorldButton.gameObject.SetActive(true);
                return;
            }

            // Collapses the options only if the countdown is still running; if it already reached
            // zero, the collapse has happened.
            if (_timeCounterCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_timeCounterCoroutine);
                PlayPanelAnimation();
                _timeCounterCoroutine = null;
            }


            // LitJson maps the response body to UseEnergyDTO; only userCurrency is used.
            JsonReader reader = new JsonReader(response.DataAsText);

            UseEnergyDTO item = JsonMapper.ToObject<UseEnergyDTO>(reader);

            _pouSmash.UserData.UserCurrency = item.userCurrency;
            _pouSmash.ChiEnergyController.DecreaseChiEnergy(_resumeByChiCost);
            _pouSmash.ChiEnergyController.UpdateChiEnergyText();
            // Starts the continue countdown UI; its finish event closes this popup and resumes the
            // game.
            CountDownController.CountDownFinishedEvent += CountDownControllerOnCountDownFinishedEvent;
            UIElements.SetActive(false);
            CountDownUI.SetActive(true);
        }

        /// <summary>
        /// Resumes the countdown once the not-enough-chi popup closes; other popups are ignored.
        /// </summary>
        private void NotEnoughChiPopup_OnClosed(ContentType contentType)
        {
            if (contentType != ContentType.NotEnoughChiPopup) return;

            Nav.Popup.Closed -= NotEnoughChiPopup_OnClosed;
            _stopTimeCounterCoroutine = false;
        }

        /// <summary>
        /// Resumes the countdown once the upgrade popup closes.
        /// </summary>
        private void UpgradePopup_OnClosed(ContentType contentType)
        {
            if (contentType != ContentType.UpgradePopup) return;

            Nav.Popup.Closed -= UpgradePopup_OnClosed;
            _stopTimeCounterCoroutine = false;
        }

        /// <summary>
        /// Waits for Menu specifically, then shows the episode map.
        /// </summary>
        private void WorldMapPanel_OnOpened(ContentType contentType)
        {
            if (contentType != ContentType.Menu) return;

            Nav.Panel.Opened -= WorldMapPanel_OnOpened;
            _pouSmash.MapPanelView.ShowEpisodeMap();
        }
        #endregion
        
        /// <summary>
        /// Goes straight to Menu, with no transition and no ad, and sets
        /// MapPanelView.ReturnFromLevel for the map.
        /// </summary>
        public void ReturnLevelSelect()
        {
            ResetPanelAnimation(); 

            _pouSmash.LevelController.DeadCountInSameLevel = 0;
            PouSmash.Instance.MapPanelView.ReturnFromLevel = true;
            Nav.Popup.Close(ContentType.GameOverPopup);
            Nav.Panel.ChangePanel(ContentType.Menu);
        }

        /// <summary>
        /// If the animator is not in "Empty", it logs an error and forces that state. One fixed
        /// update later it triggers "Play" with its sound, so the trigger starts from Empty.
        /// </summary>
        private void PlayCloudAnimation()
        {
            if (!CloudAnimator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
            {
                Debug.LogError("NOT EMPTY PlayVictoryAnimation__Play!!!!!");
                CloudAnimator.Play("Empty");
            }

            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                CloudAnimator.SetTrigger("Play");
               _pouSmash.AudioController.PlayInGameAudio(AudioClipTypes.DefeatCloudOpen);
            });
        }

        /// <summary>
        /// Snaps the clouds to "Empty" and hides and rescales the panel at once; the "Close"
        /// trigger follows 0.1 seconds later.
        /// </summary>
        private void ResetCloudAnimation()
        {
            MELRETRACoroutineController.DoAfterGivenTime(0.1f, () =>
            {
                CloudAnimator.SetTrigger("Close");
            });

            CloudAnimator.Play("Empty");
            FailedPanel.gameObject.SetActive(false);
            FailedPanel.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Stores the action, then shows an interstitial only when requirements pass and a
        /// placement is ready. CBLocation.LevelComplete is preferred over UnityAdsPlacements.video.
        /// When no ad is shown, the action runs immediately.
        /// </summary>
        public void ShowAdOperations(Action actionToInvoke = null)
        {
            _actionToInvokeAfterAd = actionToInvoke;
          
            bool hasChartboostAdReady = _pouSmash.GalriTroController.HasInterstitial(CBLocation.LevelComplete);
            bool hasUnityAdsReady = _pouSmash.GalriTroController.HasInterstitial(UnityAdsPlacements.video);

            if (_pouSmash.GalriTroController.CheckAllAdRequirements(AdTypes.Interstitials))
            {
                if (hasChartboostAdReady || hasUnityAdsReady)
                {
                    _pouSmash.GalriTroController.AdStarted += GalriTroController_InsterstitalAdStarted;

                    if (hasChartboostAdReady)
                        _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, CBLocation.LevelComplete,
                            AdSource.Unity);
                    else
                        _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, UnityAdsPlacements.video,
                            AdSource.Unity);

                    // The action is left to the ad event handlers.
                    return;
                }
            }

            if (_actionToInvokeAfterAd != null)
            {
                _actionToInvokeAfterAd();
                _actionToInvokeAfterAd = null;
            }
        }

        /// <summary>
        /// If the ad fails to start, the deferred action runs right away; if it starts, the action
        /// waits for AdFinished.
        /// </summary>
        private void GalriTroController_InsterstitalAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.Interstitials) return;

            _pouSmash.GalriTroController.AdStarted -= GalriTroController_InsterstitalAdStarted;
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

        /// <summary>
        /// Runs and clears the action whatever isSuccessful says.
        /// </summary>
        private void GalriTroController_InsterstitalAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.Interstitials) return;
            _pouSmash.GalriTroController.AdFinished -= GalriTroController_InsterstitalAdFinished;
            if (_actionToInvokeAfterAd != null)
            {
                _actionToInvokeAfterAd();
                _actionToInvokeAfterAd = null;
            }            
        }

        /// <summary>
        /// Disables the watch button once a rewarded start is reported, success or not. A failed
        /// start resumes the countdown; a successful one listens for the reward and the finish.
        /// </summary>
        private void GalriTroController_RewardedVideoAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo)            
                return;

            WatchAdToContinueButton.interactable = false;
            _pouSmash.GalriTroController.AdStarted -= GalriTroController_RewardedVideoAdStarted;
            if (!isSuccessful)
            {
                _stopTimeCounterCoroutine = false; 
                return;
            }
            _pouSmash.GalriTroController.VirtualCurrencyTaken += GalriTroController_VirtualCurrencyTaken;
            _pouSmash.GalriTroController.AdFinished += GalriTroController_RewardedVideoAdFinished;
        }       

        /// <summary>
        /// Records the current level id without checking isSuccessful; RewardedVideoAdFinished
        /// reads it through GetIsVideoWatched.
        /// </summary>
        private void GalriTroController_VirtualCurrencyTaken(bool isSuccessful, MediationTypes mediationType)
        {
            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken; 
            SetIsVideoWatched(_pouSmash.LevelController.CurrentLevel.id);

        }

        /// <summary>
        /// Grants a continue only if a reward was recorded for this level and the ad succeeded.
        /// Otherwise the countdown resumes; for example, LastVideoWatchedLevel 0 on level 15 with
        /// no reward resumes it.
        /// </summary>
        private void GalriTroController_RewardedVideoAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.RewardedVideo)
                return; 

            // The reward handler is removed here too, in case the reward callback never fired.
            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
            _pouSmash.GalriTroController.AdFinished -= GalriTroController_RewardedVideoAdFinished;
            if (!GetIsVideoWatched() || !isSuccessful)
            {
                _stopTimeCounterCoroutine = false;
                return;
            }

            // Same collapse and countdown UI as the chi path.
            if (_timeCounterCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_timeCounterCoroutine);
                PlayPanelAnimation();
                _timeCounterCoroutine = null;
            }

            CountDownController.CountDownFinishedEvent += CountDownControllerOnCountDownFinishedEvent;
            WorldButton.gameObject.SetActive(false);
            UIElements.SetActive(false);
            CountDownUI.SetActive(true);
        }

        private bool GetIsVideoWatched()
        {
            return LastVideoWatchedLevel == _pouSmash.LevelController.CurrentLevel.id;
        }

        private void SetIsVideoWatched(int levelId)
        {
            LastVideoWatchedLevel = levelId;
        }

        /// <summary>
        /// PopupOnClosed is subscribed before Close, so the game resumes only after this popup has
        /// finished closing.
        /// </summary>
        private void CountDownControllerOnCountDownFinishedEvent()
        {
            CountDownController.CountDownFinishedEvent -= CountDownControllerOnCountDownFinishedEvent;
            Nav.Popup.Closed += PopupOnClosed;
            Nav.Popup.Close(ContentType.GameOverPopup);
        }

        private void CountDownControllerOnCountDownFinishedEventForRestart()
        {
            CountDownController.CountDownFinishedEvent -= CountDownControllerOnCountDownFinishedEventForRestart;
            Nav.Popup.CloseAndDo(() =>
            {
                PouSmash.Instance.GamePanelView.StartGame(false);
            });
        }

        /// <summary>
        /// Unsubscribes on any popup close, then resumes with resumedWithChiOrAd only if the closed
        /// popup is this one.
        /// </summary>
        private void PopupOnClosed(ContentType contentType)
        {
            Nav.Popup.Closed -= PopupOnClosed;
            if (contentType != ContentType.GameOverPopup)
                return;
            PouSmash.Instance.GamePanelView.StartGame(resumedWithChiOrAd: true);
        }
    }
}
