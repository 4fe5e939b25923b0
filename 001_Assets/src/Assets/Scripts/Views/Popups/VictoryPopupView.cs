/*
 * Runs the end-of-level victory screen. After the popup opens, it plays the cloud animation and
 * waits 1.35 seconds. It then chains through an optional single-spell purchase popup and any
 * achievement unlocks before OpenVictoryPopup fills in stars, chi totals and button states. Each
 * exit button first goes through ShowAdOperations, which may show an interstitial, then stores a
 * follow-up in _actionToInvokeAfterClaimRewards and sends the claim-rewards request; the response
 * handler applies the returned currency, then runs and clears that follow-up. A separate
 * rewarded-video path sets _isVideoWatched and scales the shown chi reward, and that flag is sent
 * with every claim request.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Raldadex.GalriTro;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using ChartboostSDK;
using I2.Loc;
using LitJson;
using UiParticles;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Views.Popups
{
    /// <summary>
    /// Overrides the PopupView hooks Open, OnOpened, Close and OnClosed. The event handlers below
    /// each remove themselves when their own content or ad type arrives, so a stale subscription
    /// does not fire on a later popup.
    /// </summary>
    public class VictoryPopupView : PopupView
    {
        #region Properties

        /// <summary>
        /// Shown by OpenVictoryPopup, then shrunk and hidden by Close or ResetVictoryAnimation.
        /// Both restore its scale to one, so the next opening starts at full size.
        /// </summary>
        [Header("Victory Variables")]
        public RectTransform VictoryPanel;
        /// <summary>
        /// Driven by the state name "Empty" and the triggers "Play" and "Close"; these strings must
        /// match the animator controller.
        /// </summary>
        public Animator VictoryAnimator;

        /// <summary>
        /// ChiRewardText counts up to the total and later shows the video-boosted total; the other
        /// three show the enemy, bonus and star parts set in OpenVictoryPopup.
        /// </summary>
        public Text ChiRewardText, ChiRewardEnemiesText,ChiRewardBonusText, ChiRewardStarText;

        /// <summary>
        /// Filled with a translated line carrying 1 + watchVideoRewardMultiplier; for example, a
        /// multiplier of 1.0 shows 2.
        /// </summary>
        public Text WinText;
        /// <summary>
        /// Reset to false by every OpenVictoryPopup, set by
        /// GalriTroController_VirtualCurrencyTaken, and passed to every claim-rewards request.
        /// </summary>
        public bool _isVideoWatched;
        /// <summary>
        /// Shown only when _tutorialRequirementCheck is true.
        /// </summary>
        public Transform TransformWatchAdPanel;

        /// <summary>
        /// Interactability comes from SetButtonsInteractables plus the level-id checks in
        /// OpenVictoryPopup; ButtonWatchAd is switched off as soon as a rewarded video start event
        /// arrives.
        /// </summary>
        public Button ButtonNextLevel, ButtonReturnToEpisodeMap, ButtonReplay, ButtonReturnToWorld, ButtonFacebookShare,
                      ButtonWatchAd;

        /// <summary>
        /// ArrangeStar indexes these lists at positions 0 to 2, so each needs at least three
        /// entries.
        /// </summary>
        public List<GameObject> ActiveStarsList;
        public List<GameObject> DisabledStarsList;
        public List<GameObject> HandsList;

        /// <summary>
        /// Enabled only for a three-star result.
        /// </summary>
        public Transform ThreeStarsParticleAnimation;

        /// <summary>
        /// Flown to ChiDestinationPosition by a tween, then put back at its starting local position
        /// and hidden.
        /// </summary>
        public GameObject AddChiParticleObject;
        public Transform ChiDestinationPosition;

        public AudioClip WaitingAudioClip;
        /// <summary>
        /// Looping source started in OnOpened when effects are on. It is stopped in OnClosed and
        /// when a rewarded video starts, and faded back in after a rewarded video pays out with
        /// music on.
        /// </summary>
        public AudioSource WaitingAudioSource;

        private AudioClip _scoreAudioClip;
        private List<AudioClip> _starAudioClips;

        /// <summary>
        /// Follow-up chosen by a button click and run by OnClaimWaitingUserRewardsRequestFinished,
        /// which nulls it afterwards so a second response does nothing.
        /// </summary>
        private Action _actionToInvokeAfterClaimRewards;     
        /// <summary>
        /// Set by the next-level and return-to-map clicks; while true, a further click of either
        /// returns early, until the stored follow-up clears it.
        /// </summary>
        private bool _isOpen;

        /// <summary>
        /// Kept as a double so the video multiplier can add fractions; it is displayed rounded up.
        /// </summary>
        private double _currentChiReward;

        private NavParams _currentNavParams;

        /// <summary>
        /// Filled on the first RestartUiParticles call and reused afterwards.
        /// </summary>
        private ParticleSystem[] _uiParticleSystems;

        public string GameName = "POU: The First Smash";

        /// <summary>
        /// _tutorialRequirementCheck is false only at tutorial step Level5Extra on level id 6. In
        /// that case it hides the ad panel, disables the buttons, skips the spell purchase popup
        /// and changes the achievement unlock argument.
        /// </summary>
        private bool _shouldOpenSpellPurchasePopup, _tutorialRequirementCheck;
        /// <summary>
        /// Language folder inserted into the share page address; defaults to English.
        /// </summary>
        private string _fbShareCountryCode;
        /// <summary>
        /// Held in a field so the ad event handlers can run it when an interstitial ends or fails
        /// to start; cleared after each run.
        /// </summary>
        private Action _actionToInvokeAfterAd;
        #endregion

        #region Unity Functions
        /// <summary>
        /// The language is read once here, so a language change after Awake is not reflected in the
        /// share address. Any language outside the seven listed falls back to English.
        /// </summary>
        private void Awake()
        {
            _fbShareCountryCode = "English";

            if (LocalizationManager.CurrentLanguage == "Turkish" ||
                LocalizationManager.CurrentLanguage == "Arabic" ||
                LocalizationManager.CurrentLanguage == "German" ||
                LocalizationManager.CurrentLanguage == "Spanish" ||
                LocalizationManager.CurrentLanguage == "French" ||
                LocalizationManager.CurrentLanguage == "Portuguese" ||
                LocalizationManager.CurrentLanguage == "Russian")
            {
                _fbShareCountryCode = LocalizationManager.CurrentLanguage;
            }
        }

        /// <summary>
        /// Undoes the EnableMultiplePress(false) from OpenVictoryPopup whenever this object is
        /// disabled, not only through Close.
        /// </summary>
        void OnDisable()
        {
            CreaButton.EnableMultiplePress(true);
        }
        #endregion

        #region Open Close
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            // Keeps the navigation parameters passed in after the base open has run.
            _currentNavParams = navParams;
        }

        protected override void OnOpened()
        {
            base.OnOpened();
            // Clears leftover enemy objects from the game panel before the victory sequence
            // starts.
            _pouSmash.GamePanelView.DestroyAllChildrenOnEnemySpawnContainer();

            // The waiting loop starts only when sound effects are on, at a fixed volume of 0.2.
            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                WaitingAudioSource.clip = WaitingAudioClip;
                WaitingAudioSource.playOnAwake = false;
                WaitingAudioSource.loop = true;
                WaitingAudioSource.volume = 0.2f;
                WaitingAudioSource.Play();
            }

            // Example: tutorial step Level5Extra with level id 6 gives false; any other step or
            // level gives true.
            _tutorialRequirementCheck = !(_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.Level5Extra &&
                                        _pouSmash.LevelController.CurrentLevel.id == 6);

            // The animation waits one fixed update. The purchase and achievement chain starts 1.35
            // seconds after opening, and OpenVictoryPopup runs only at the end of that chain.
            MELRETRACoroutineController.DoAfterFixedUpdate(PlayVictoryAnimation);

            MELRETRACoroutineController.DoAfterGivenTime(1.35f, CheckSpellPurchasePopup);
        }

        protected override void Close()
        {
            CreaButton.EnableMultiplePress(true);

            // Shrinks the panel to 0.45 over 0.25 seconds. It then restores the scale, hides the
            // panel and scales the level background back. After another 0.1 seconds it fires the
            // animator Close trigger and plays its sound.
            LeanTween.scale(VictoryPanel.gameObject, Vector3.one * 0.45f, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(
                    (() =>
                    {
                        VictoryPanel.transform.localScale = Vector3.one;
                        VictoryPanel.gameObject.SetActive(false);

                        PouSmash.Instance.GamePanelView.LevelBgManager.ScaleBackground(Vector2.one, 0.2f, 1.25f, LeanTweenType.easeOutExpo, null);

                        MELRETRACoroutineController.DoAfterGivenTime(0.1f, () => {

                            VictoryAnimator.SetTrigger("Close");
                            _pouSmash.AudioController.PlayInGameAudio(AudioClipTypes.VictoryCloudClose);
                        });
                    }));

            // Runs on its own 2.5 second timer rather than after the tween, which gives the tween
            // and the cloud close time to play before the base close.
            MELRETRACoroutineController.DoAfterGivenTime(2.5f, () => base.Close());

        }

        protected override void OnClosed()
        {
            base.OnClosed();
            // Stops the waiting loop only after the base has finished closing.
            WaitingAudioSource.Stop();
        }
        #endregion

        #region Local Functions

        /// <summary>
        /// Plays the transition with zero delay and, inside its callback, closes through the base
        /// without the shrink tween. VictoryPopup_OnClosed is subscribed before base.Close so the
        /// following IntroAnimView close is caught.
        /// </summary>
        private void CloseInstant()
        {
            _pouSmash.TransitionAnimationController.PlayAnimation(0.0f, () =>
            {
                ResetVictoryAnimation();

                Nav.Popup.Closed += VictoryPopup_OnClosed;
                base.Close();

            }, false);
        }

        private void OpenVictoryPopup()
        {
            // Blocks multi-press while the victory panel is up; Close and OnDisable turn it back
            // on.
            CreaButton.EnableMultiplePress(false);
            OpeningAudioClip = _pouSmash.AudioController.GetInGameEffectAudioClip(AudioClipTypes.VictoryScreen);

            MELRETRACoroutineController.DoAfterGivenTime(0.1f, () => PlayOpeningAudio(5.0f, 0.2f));

            VictoryPanel.gameObject.SetActive(true);

            RestartUiParticles();

            // Resets the death counter for the level that was just won.
            _pouSmash.LevelController.DeadCountInSameLevel = 0;

            // A fresh win starts with no watched video, so the claim request and the multiplier
            // path begin from false.
            _isVideoWatched = false;
            // Example: a watchVideoRewardMultiplier of 1.0 puts "2" into the translated format
            // string.
            WinText.text = string.Format(LocalizationManager.GetTranslation("Game_Victory_WinDoubleChi").ToUpper(PouSmash.UserCultereInfo), (1.0f + _pouSmash.Config.watchVideoRewardMultiplier).ToString());

            //Chi Reward Animation
            int enemiesChi = _pouSmash.ChiEnergyController.GainedChiEnergyFromEnemies;
            int bonusChi = _pouSmash.ChiEnergyController.GainedChiEnergyFromBonus;


            ChiRewardEnemiesText.text = "x" + _pouSmash.ChiEnergyController.GainedChiEnergyFromEnemies;
            ChiRewardBonusText.text = "x" + bonusChi;

            ChiRewardStarText.text = "x" + _pouSmash.FinishLevelData.levelRewards.userRewards.chiEnergyReward.starChiEnergyReward;


            // Example: 12 chi from enemies, 3 bonus and 10 for stars gives 25. The text counts to
            // 25 over 2 seconds with no delay, and the particle flies after 3 seconds.
            _currentChiReward = enemiesChi + bonusChi + _pouSmash.FinishLevelData.levelRewards.userRewards.chiEnergyReward.starChiEnergyReward;

            MELRETRACoroutineController.StartChildCoroutine(AmountTextCoroutine(ChiRewardText, (int)_currentChiReward, 2.0f, 0.0f));
            MELRETRACoroutineController.StartChildCoroutine(AddChiParticleCoroutine(2.0f, 3));

            ArrangeStar();

            // Only level ids below 500 are stored as the last played level.
            if (_pouSmash.LevelController.CurrentLevel.id < 500)
            {
                _pouSmash.LastPlayedLevelId = _pouSmash.LevelController.CurrentLevel.id;

            }

            ButtonWatchAd.interactable = true;

            // Outside the tutorial case, the watch-ad panel and the buttons are enabled; inside
            // it, both are off.
            TransformWatchAdPanel.gameObject.SetActive(_tutorialRequirementCheck);

            SetButtonsInteractables(_tutorialRequirementCheck);

            // Level id 120 turns off all three buttons, whatever the tutorial check gave. It sets
            // the newly-ended flag only when that key does not exist yet.
            if (_pouSmash.LevelController.CurrentLevel.id == 120)
            {
                SetButtonsInteractables(false);
                if (!_pouSmash.UserData.UserProgress.HasGameNewlyEndedKeyExist())
                {
                    _pouSmash.UserData.UserProgress.SetGameNewlyEnded(true);
                }
            }
            else
            {
                // Any other id divisible by 40, for example 80, disables only the return-to-map
                // button.
                if (_pouSmash.LevelController.CurrentLevel.id % 40 == 0)
                {
                    ButtonReturnToEpisodeMap.interactable = false;
                }
            }
        }

        /// <summary>
        /// If the purchase controller asks for a spell popup and the tutorial check passes, the
        /// popup opens and the chain resumes in SingleSpellPurchase_OnClosed; otherwise it goes
        /// straight to the achievement check.
        /// </summary>
        private void CheckSpellPurchasePopup()
        {
            _shouldOpenSpellPurchasePopup = _pouSmash.PurchaseController.ShouldOpenSingleSpellPurchasePopup();
            if (_shouldOpenSpellPurchasePopup && _tutorialRequirementCheck)
            {
                Nav.Popup.OpenPopup(new SingleSpellPurchasePopupParams(_pouSmash.PurchaseController.GetSingleSpellPurchaseType()));
                Nav.Popup.Closed += SingleSpellPurchase_OnClosed;
            }
            else
            {
                CheckAchievementPopup();
            }
        }

        private void SingleSpellPurchase_OnClosed(ContentType contentType)
        {
            // Closes of other popups are ignored and leave the handler subscribed until the spell
            // popup itself closes.
            if (contentType == ContentType.SingleSpellPurchasePopupView)
            {
                Nav.Popup.Closed -= SingleSpellPurchase_OnClosed;
                CheckAchievementPopup();
            }
        }

        /// <summary>
        /// Completed achievements are unlocked with !_tutorialRequirementCheck as the first
        /// argument; progressed-but-incomplete ones use true. Both hand over OpenVictoryPopup as
        /// the callback, so opening the panel is left to that controller.
        /// </summary>
        private void CheckAchievementPopup()
        {
            if (_pouSmash.AchievementController.IsAchievementsCompletedInLevel())
            {
                _pouSmash.AchievementController.UnlockAchievementsCompletedInLevel(!_tutorialRequirementCheck, OpenVictoryPopup);
            }
            else if (_pouSmash.AchievementController.IsAchievementsProgressedInLevel())
            {
                _pouSmash.AchievementController.UnlockAchievementsCompletedInLevel(true, OpenVictoryPopup);
            }
            else
            {
                OpenVictoryPopup();
            }
        }

        public void LoadEpisode()
        {
            // Loads all assets of the current episode in a child coroutine, then asks the map
            // panel to load the episode in the completion callback.
            MELRETRACoroutineController.StartChildCoroutine(
                _pouSmash.AssetBundleController.LoadEpisodeAssetsAllAtOnceAsync(
                   _pouSmash.EpisodeController.CurrentEpisode, () =>
                   {
                       _pouSmash.MapPanelView.LoadEpisode();
                   }));
        }

        private void SetButtonsInteractables(bool isEnabled)
        {

            // Next level also stays off at the end of an episode, even when isEnabled is true.
            ButtonNextLevel.interactable = isEnabled && !PousmashUtil.IsEndOfEpisode(_pouSmash.LevelController.CurrentLevel.id);
            ButtonReturnToEpisodeMap.interactable = isEnabled;
            ButtonReplay.interactable = isEnabled;

            // The share button depends only on a platform user id existing, not on isEnabled.
            ButtonFacebookShare.gameObject.SetActive(!string.IsNullOrEmpty(_pouSmash.UserData.PlatformUserId));
        }

        /// <summary>
        /// Hides every hand, then schedules one star sound per earned star, 0.5 seconds apart
        /// starting at 0.8 seconds, and shows the hand at index starCount − 1. A star count other
        /// than 1, 2 or 3 only hides the hands and leaves the stars and the particle as they were.
        /// </summary>
        private void ArrangeStar()
        {
            int starCount = _pouSmash.FinishLevelData.levelRewards.levelStarCount;

            for (int i = 0; i < 3; i++)
            {
                HandsList[i].SetActive(false);
            }

            if (starCount == 3)
            {
                _pouSmash.DoAfterGivenTime(0.8f, () =>
                {
                    _pouSmash.AudioController.PlayVictoryStarAudio(1);
                });

                _pouSmash.DoAfterGivenTime(1.3f, () =>
                {
                    _pouSmash.AudioController.PlayVictoryStarAudio(2);
                });

                _pouSmash.DoAfterGivenTime(1.8f, () =>
                {
                    _pouSmash.AudioController.PlayVictoryStarAudio(3);
                });

                ThreeStarsParticleAnimation.gameObject.SetActive(true);
                HandsList[2].SetActive(true);

                for (int i = 0; i < 3; i++)
                {
                    ActiveStarsList[i].SetActive(true);
                }
            }
            else if (starCount == 2)
            {
                _pouSmash.DoAfterGivenTime(0.8f, () =>
                {
                    _pouSmash.AudioController.PlayVictoryStarAudio(1);
                });

                _pouSmash.DoAfterGivenTime(1.3f, () =>
                {
                    _pouSmash.AudioController.PlayVictoryStarAudio(2);
                });

                ThreeStarsParticleAnimation.gameObject.SetActive(false);

                HandsList[1].SetActive(true);

                ActiveStarsList[0].SetActive(true);
                ActiveStarsList[1].SetActive(false);
                ActiveStarsList[2].SetActive(true);

                HandsList[0].SetActive(false);
            }
            else if (starCount == 1)
            {
                _pouSmash.DoAfterGivenTime(0.8f, () =>
                {
                    _pouSmash.AudioController.PlayVictoryStarAudio(1);
                });

                ThreeStarsParticleAnimation.gameObject.SetActive(false);

                HandsList[0].SetActive(true);

                ActiveStarsList[0].SetActive(true);
                ActiveStarsList[1].SetActive(false);
                ActiveStarsList[2].SetActive(false);
            }

        }

        private void RestartUiParticles()
        {
            // Child particle systems are collected only on the first call, so components added
            // later are not picked up; every call restarts all cached ones.
            if (_uiParticleSystems == null)
            {
                UiParticles.UiParticles[] uiParticles = GetComponentsInChildren<UiParticles.UiParticles>();
                _uiParticleSystems = new ParticleSystem[uiParticles.Length];
                for (int i = 0; i < _uiParticleSystems.Length; i++)
                {
                    _uiParticleSystems[i] = uiParticles[i].GetComponent<ParticleSystem>();
                }
            }

            for (int i = 0; i < _uiParticleSystems.Length; i++)
            {
                _uiParticleSystems[i].Play();
            }
        }

        private bool CheckRewardExist()
        {
            // Example: level id 15 with spellId 2 gives true, and id 14 gives false. A true result
            // makes the button handlers leave through CloseInstant toward the awards screen.
            return _pouSmash.LevelController.CurrentLevel.id % 5 == 0 && _pouSmash.FinishLevelData.levelRewards.userRewards.extraUserReward.spellId > 0;
        }

        #endregion

        #region Coroutine Functions
        /// <summary>
        /// Counts the text from x0 to amount over moveTime, stepping by fixedDeltaTime each fixed
        /// update. Example: amount 25 and moveTime 2 show x6 at time 0.5 (6.25 formatted with F0).
        /// The loop stops before reaching moveTime, so the exact final value is written after it.
        /// </summary>
        private IEnumerator AmountTextCoroutine(Text amountText, int amount, float moveTime, float delay)
        {
            amountText.text = "x0";
            yield return new WaitForSeconds(delay);

            float time = 0.0f;

            _pouSmash.AudioController.PlayVictoryCountAudio();

            while (time < moveTime)
            {
                amountText.text = "x" + (time / moveTime * amount).ToString("F0");

                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            amountText.text = "x" + amount.ToString("F0");
            time = 0.0f;

            // The start position is captured so the particle can be put back 1.5 seconds after it
            // arrives.
            Vector3 firstPosOfChiParticle = AddChiParticleObject.transform.localPosition;

            AddChiParticleObject.SetActive(true);
            LeanTween.move(AddChiParticleObject, ChiDestinationPosition.position, 2.0f).setOnComplete(() =>
            {
                MELRETRACoroutineController.DoAfterGivenTime(1.5f, () =>
                {
                    AddChiParticleObject.transform.localPosition = firstPosOfChiParticle;
                    AddChiParticleObject.SetActive(false);
                });
            


            });
            

            yield return null;
        }

        private IEnumerator AddChiParticleCoroutine(float moveTime, float delay)
        {
            // Waits for delay, moves the particle over moveTime, then after another moveTime puts
            // it back at its captured position and hides it.
            yield return new WaitForSeconds(delay);

            Vector3 firstPosOfChiParticle = AddChiParticleObject.transform.localPosition;

            AddChiParticleObject.SetActive(true);
            LeanTween.move(AddChiParticleObject, ChiDestinationPosition.position, moveTime).setOnComplete(() =>
            {
                MELRETRACoroutineController.DoAfterGivenTime(moveTime, () =>
                {
                    AddChiParticleObject.transform.localPosition = firstPosOfChiParticle;
                    AddChiParticleObject.SetActive(false);
                });

            });


            yield return null;
        }
        #endregion

        #region Unity UI CallBacks

        public void OnRestartButtonClick()
        {
            // With an extra reward, the game leaves through CloseInstant to the map and awards;
            // otherwise the music fades in and, once the claim response arrives, the popup closes
            // and the game restarts. The claim request is sent in both branches.
            ShowAdOperations(delegate
            {
                if (CheckRewardExist())
                {
                    _actionToInvokeAfterClaimRewards = CloseInstant;
                }
                else
                {
                    _pouSmash.AudioController.FadeInAudio(_pouSmash.AudioController.GameMusicAudioSource, 1.0f, 1.0f);
                    _actionToInvokeAfterClaimRewards = () =>
                    {
                        Nav.Popup.CloseAndDo(() =>
                        {
                            ResetVictoryAnimation();
                            PouSmash.Instance.GamePanelView.StartGame();
                        });
                    };
                }

                LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);
            });
        }

        public void OnWorldButtonClick()
        {
            ShowAdOperations(delegate
            {
                // Always leaves through CloseInstant once the claim response arrives.
                _actionToInvokeAfterClaimRewards = CloseInstant;
                LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);
            });
        }

        public void OnReturnMapButtonClick()
        {
            ShowAdOperations(delegate
            {
                if (CheckRewardExist())
                {
                    _actionToInvokeAfterClaimRewards = CloseInstant;
                }
                else
                {
                    //You must add this block because the player can stop before getting the rewards.
                    if (_isOpen)
                        return;

                    _isOpen = true;

                    // Plays the transition and switches to the map panel. Inside the same
                    // callback, it resets and closes this popup 0.25 seconds later and clears
                    // _isOpen there.
                    _actionToInvokeAfterClaimRewards = () =>
                    {
                        _pouSmash.TransitionAnimationController.PlayAnimation(0.0f, () =>
                        {
                            MELRETRACoroutineController.DoAfterGivenTime(0.25f, () =>
                            {
                                ResetVictoryAnimation();
                                base.Close();
                                _isOpen = false;
                            });

                            // Subscribed before ChangePanel so the map panel opened event is
                            // caught and the episode map is shown.
                            Nav.Panel.Opened += OnWorldMapOpened;
                            Nav.Panel.ChangePanel(ContentType.MapPanelView);
                        },false);
                    };

                }

                LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);
            });
        }

        public void OnNextLevelButtonClick()
        {
            ShowAdOperations(delegate
            {
                if (CheckRewardExist())
                {
                    _actionToInvokeAfterClaimRewards = CloseInstant;
                }
                else
                {
                    //You must add this block because the player can stop before getting the rewards.
                    if (_isOpen)
                        return;

                    _isOpen = true;

                    // Closes the popup and, in the close callback, advances the level, resets the
                    // animation and runs the base close before clearing _isOpen.
                    _actionToInvokeAfterClaimRewards = () =>
                    {
                        Nav.Popup.CloseAndDo(() =>
                        {
                            PouSmash.Instance.LevelController.NextLevel();

                            ResetVictoryAnimation();
                            base.Close();

                            _isOpen = false;
                        });
                    };
                }

                LogicRequestHelper.ClaimWaitingUserRewards(_isVideoWatched, OnClaimWaitingUserRewardsRequestFinished);
            });
        }

        public void OnWatchAdButtonClick()
        {
            // Only subscribes to the ad start event here; the rest of the rewarded-video flow
            // continues in the handlers at the end of the class.
            _pouSmash.GalriTroController.AdStarted += GalriTroController_RewardedVideoAdStarted;
            _pouSmash.GalriTroController.ShowAd(AdTypes.RewardedVideo, CBLocation.LevelComplete);
        }

        public void OnFacebookShareButtonClicked()
        {
            string baseUrlPart = string.Empty;

            Uri uri;
            // The share page address is built from the configured root URL, the language folder
            // and the episode number. End-of-episode levels use a boss page; other levels add the
            // level id and the star count.
            if (PousmashUtil.IsEndOfEpisode(_pouSmash.LevelController.CurrentLevel.id))
            {
                uri = new Uri(string.Format("{0}/{1}/og_gamevictory_episode{2}_boss.html", _pouSmash.Config.openGraphShareRootUrl, _fbShareCountryCode, (int)_pouSmash.LevelController.Episode));
            }
            else
            {
                uri = new Uri(string.Format("{0}/{1}/og_gamevictory_episode{2}_level{3}_star{4}.html", _pouSmash.Config.openGraphShareRootUrl, _fbShareCountryCode, (int)_pouSmash.LevelController.Episode, _pouSmash.LevelController.CurrentLevel.id, _pouSmash.FinishLevelData.levelRewards.levelStarCount));
            }

            // The handler removes itself only for a Share event and then hides the share button.
            _pouSmash.SocialController.FacebookShareStarted += SocialController_FacebookShareStarted;
            _pouSmash.SocialController.ShareOnWall(uri, string.Empty, string.Empty);
        }


        private void SocialController_FacebookShareStarted(bool isSuccessful, FacebookShareTypes facebookShareType)
        {
            if (facebookShareType == FacebookShareTypes.Share)
            {
                _pouSmash.SocialController.FacebookShareStarted -= SocialController_FacebookShareStarted;
                ButtonFacebookShare.gameObject.SetActive(false);
            }
        }

        private void VictoryPopup_OnClosed(ContentType contentType)
        {
            // Waits for IntroAnimView to close; closes of other types leave it subscribed. With no
            // extra reward it just changes to the map; otherwise it first subscribes
            // MapPanel_OnOpened so the awards popup follows.
            if (contentType == ContentType.IntroAnimView)
            {
                Nav.Popup.Closed -= VictoryPopup_OnClosed;

                if (!CheckRewardExist())
                {
                    Nav.Panel.ChangePanel(ContentType.MapPanelView);
                }
                else
                {
                    Nav.Panel.Opened += MapPanel_OnOpened;
                    Nav.Panel.ChangePanel(ContentType.MapPanelView);
                }
            }
        }

        private void MapPanel_OnOpened(ContentType contentType)
        {
            // Unsubscribes on the first opened event whatever its type, so the awards popup opens
            // only if that first panel is the map.
            Nav.Panel.Opened -= MapPanel_OnOpened;

            if (contentType == ContentType.MapPanelView)
            {

                Nav.Popup.Open(new AwardsScreenPopupParams(_pouSmash.FinishLevelData),true);
            }
        }

        private void OnWorldMapOpened(ContentType contentType)
        {
            // Unlike MapPanel_OnOpened, stays subscribed until the map panel itself opens.
            if (contentType == ContentType.MapPanelView)
            {
                Nav.Panel.Opened -= OnWorldMapOpened;
                _pouSmash.MapPanelView.ShowEpisodeMap();
            }
        }

        private void OnClaimWaitingUserRewardsRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            // On status 200 the body is parsed, the local currency is replaced, and only the
            // difference is fed to the chi controller; an extra spell reward is added too. The
            // stored follow-up runs whether or not the request succeeded, so navigation goes ahead
            // even on a failed or null response.
            if (response != null && response.StatusCode == 200)
            {
                JsonReader reader = new JsonReader(response.DataAsText);
                UseEnergyDTO useEnergyDTO = JsonMapper.ToObject<UseEnergyDTO>(reader);

                // Example: a returned chiEnergy of 150 against a local 120 gives 30. This must be
                // computed before the assignment below, which would otherwise make the difference
                // zero.
                int gainedChiEnergy = useEnergyDTO.userCurrency.chiEnergy - _pouSmash.UserData.UserCurrency.chiEnergy;
                _pouSmash.UserData.UserCurrency = useEnergyDTO.userCurrency;
                _pouSmash.ChiEnergyController.IncreaseChiEnergyLocaly(gainedChiEnergy, false, true, 1.0f, 1.0f);

                bool isExtraRewardExist = _pouSmash.FinishLevelData.IsExtraRewardExist;
                if (isExtraRewardExist)
                {
                    _pouSmash.UserData.AddSpell((PlayerSpellTypes)_pouSmash.FinishLevelData.levelRewards.userRewards.extraUserReward.spellId,
                                                _pouSmash.FinishLevelData.levelRewards.userRewards.extraUserReward.amount);
                }
            }

            if (_actionToInvokeAfterClaimRewards != null)
            {
                _actionToInvokeAfterClaimRewards();
                _actionToInvokeAfterClaimRewards = null;
            }
        }

        #endregion

        #region OPTIMIZE KIRILIYORDU
        private void PlayVictoryAnimation()
        {
            // Forces the animator to Empty if it is elsewhere and fires Play one fixed update
            // later, so the trigger acts from a known state.
            if (!VictoryAnimator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
            {
                VictoryAnimator.Play("Empty");
            }

            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                VictoryAnimator.SetTrigger("Play");
                _pouSmash.AudioController.PlayInGameAudio(AudioClipTypes.VictoryCloudOpen);
            });
        }

        private void ResetVictoryAnimation()
        {
            // Returns the animator and the panel to their state before opening, so the popup can
            // be shown again.
            VictoryAnimator.Play("Empty");
            VictoryPanel.gameObject.SetActive(false);
            VictoryPanel.transform.localScale = Vector3.one;
        }
        #endregion

        #region GALRITRO EVENTS

        public void ShowAdOperations(Action actionToInvoke = null)
        {
            // Stores the action and checks the interstitial requirements. If they pass and a
            // placement is ready, the CBLocation.LevelComplete placement is preferred over the
            // UnityAdsPlacements.video one, and the action waits for the ad events. In every other
            // case the action runs at once and is cleared.
            _actionToInvokeAfterAd = actionToInvoke;

            bool isChartboostInterstitialReady = _pouSmash.GalriTroController.HasInterstitial(CBLocation.LevelComplete);
            bool isUnityAdsInterstitialReady = _pouSmash.GalriTroController.HasInterstitial(UnityAdsPlacements.video);

            if (_pouSmash.GalriTroController.CheckAllAdRequirements(AdTypes.Interstitials))
            {
                if (isChartboostInterstitialReady || isUnityAdsInterstitialReady)
                {
                    // Subscribed before ShowAd so a start event raised during that call is still
                    // caught.
                    _pouSmash.GalriTroController.AdStarted += GalriTroController_InsterstitalAdStarted;

                    if (isChartboostInterstitialReady)
                    {
                        _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, CBLocation.LevelComplete);
                    }
                    else
                    {
                        _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, UnityAdsPlacements.video);
                    }
                }
                else
                {
                    if (_actionToInvokeAfterAd != null)
                    {
                        _actionToInvokeAfterAd();
                        _actionToInvokeAfterAd = null;
                    }
                }
            }
            else
            {
                if (_actionToInvokeAfterAd != null)
                {
                    _actionToInvokeAfterAd();
                    _actionToInvokeAfterAd = null;
                }
            }
        }


        private void GalriTroController_InsterstitalAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            // A failed start runs the stored action immediately; a successful one defers it to the
            // finished handler.
            if (adType == AdTypes.Interstitials)
            {
                _pouSmash.GalriTroController.AdStarted -= GalriTroController_InsterstitalAdStarted;

                if (isSuccessful)
                {
                    _pouSmash.GalriTroController.AdFinished += GalriTroController_InsterstitalAdFinished;
                }
                else
                {
                   
                    if (_actionToInvokeAfterAd != null)
                    {
                        _actionToInvokeAfterAd();
                        _actionToInvokeAfterAd = null;
                    }
                }
            }
        }

        private void GalriTroController_InsterstitalAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            // Runs the stored action whether or not the ad finished successfully.
            if (adType == AdTypes.Interstitials)
            {
                _pouSmash.GalriTroController.AdFinished -= GalriTroController_InsterstitalAdFinished;

                if (_actionToInvokeAfterAd != null)
                {
                    _actionToInvokeAfterAd();
                    _actionToInvokeAfterAd = null;
                }
            }
        }

        private void GalriTroController_RewardedVideoAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            // The button is disabled as soon as a start event arrives, success or not. Only a
            // successful start stops the waiting loop and listens for the currency and finish
            // events.
            if (adType == AdTypes.RewardedVideo)
            {
                _pouSmash.GalriTroController.AdStarted -= GalriTroController_RewardedVideoAdStarted;
                ButtonWatchAd.interactable = false;

                if (isSuccessful)
                {
                    WaitingAudioSource.Stop();
                    _pouSmash.GalriTroController.VirtualCurrencyTaken += GalriTroController_VirtualCurrencyTaken;
                    _pouSmash.GalriTroController.AdFinished += GalriTroController_RewardedVideoAdFinished;
                }
            }
        }

        private void GalriTroController_VirtualCurrencyTaken(bool isSuccessful, MediationTypes mediationType)
        {
            // Removes itself, so it records at most one reward result per subscription.
            _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
            _isVideoWatched = isSuccessful;
        }

        private void GalriTroController_RewardedVideoAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            // Both the finish and the reward must have succeeded. Example: a reward of 25 with a
            // multiplier of 0.5 becomes 37.5 and is shown as 38.
            if (adType == AdTypes.RewardedVideo)
            {
                // Removes the currency handler too, in case it never fired.
                _pouSmash.GalriTroController.VirtualCurrencyTaken -= GalriTroController_VirtualCurrencyTaken;
                _pouSmash.GalriTroController.AdFinished -= GalriTroController_RewardedVideoAdFinished;

                if (isSuccessful && _isVideoWatched)
                {
                    _currentChiReward += _currentChiReward * _pouSmash.Config.watchVideoRewardMultiplier;
                    ChiRewardText.text = Mathf.Ceil((float)_currentChiReward).ToString();
                    ButtonWatchAd.interactable = false;

                    if (_pouSmash.AudioController.MusicStatus == MusicStatus.On)
                    {
                        _pouSmash.AudioController.FadeInAudio(WaitingAudioSource, 2.0f, 1.0f);
                    }
                }
            }
        }
        #endregion
    }
}
