/*
 * Runs the in-game pause popup. On open it calls SetPauseStatus(true) and SetSmashStatus(true),
 * shows the audio controller's music and effect settings and lets the player edit them, and turns
 * the Resume, Restart, Main Menu and World buttons into game-flow actions. Restart and leaving
 * both go through ShowAdOperations, which may show an interstitial ad first and then runs the
 * stored action once. That action sends a finish request for the current story, bonus or survival
 * run. Only a 200 response ends the game and moves on, either into a new run through popup-closed
 * handlers or to the map panel through panel-opened handlers.
 */
using System;
using Assets.Raldadex.GalriTro;
using Assets.Scripts.Common;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Helpers;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using ChartboostSDK;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers;
using UnityEngine;
using UnityEngine.UI;
using AdSource = PouSmashLibrary.Data.Helpers.Enums.AdSource;
using ContentType = PouSmashLibrary.Data.Helpers.Enums.ContentType;

namespace Assets.Scripts.Views.Popups
{
    /// <summary>
    /// Pause popup 
    /// </summary>
    public class PausePopupView : PopupView
    {

        #region Sounds

        public Slider EffectsVolumeSlider;

        public Slider MusicVolumeSlider;

        #endregion

        #region cached stuff

        public GameObject PauseUI;

        public GameObject WorldButtonObject;

        public GameObject CountDownUI;

        public Image MenuButtonImage;

        /// <summary>
        /// Assigned to MenuButtonImage each time the popup opens.
        /// </summary>
        public Sprite StoryEpisodeMapTexture;

        public GameObject MusicOffIcon;

        public GameObject MusicOnIcon;

        public GameObject EffectsOffIcon;

        public GameObject EffectsOnIcon;

        public Button MapButton;

        public Button RestartButton;

        public Button EpisodeButton;

        private float _effectsVolume;
        private float _musicVolume;
        /// <summary>
        /// Set in Open so that the first SetEffectsVolume or SetMusicVolume call afterwards only
        /// clears the flag and applies nothing. Open's own slider assignments can trigger such a
        /// call.
        /// </summary>
        private bool _dontchangeVolume;
        private bool _worldButtonClicked;
        /// <summary>
        /// Read by the map-open handlers after a finish request succeeds: true shows the episode
        /// map, false shows the earth map.
        /// </summary>
        private bool _menuButtonClicked;

        private bool _musicStatus;
        private bool _effectStatus;
        /// <summary>
        /// Guards against a second restart request. It is set inside the restart action, and
        /// cleared on close or when a finish response has status code 0, so Restart can be tried
        /// again.
        /// </summary>
        private bool _restartButtonClicked;
        /// <summary>
        /// Chooses the Close path: after Resume the popup closes directly, otherwise it closes
        /// behind a transition animation.
        /// </summary>
        private bool _resumeButttonClicked;
        /// <summary>
        /// Holds the action that runs after the interstitial flow. Each ShowAdOperations call
        /// overwrites it, and it is nulled after running so it fires at most once.
        /// </summary>
        private Action _actionToInvokeAfterAd;

        #endregion

        #region PopupView related stuff

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

           
            _restartButtonClicked = false;
            // Turned back on in Close and OnDisable.
            CreaButton.EnableMultiplePress(false);

            // Survival runs have no map to return to from here, so the map button is disabled for
            // them.
            if (GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Survival)
            {
                MapButton.interactable = false;

            }
            else
            {
                MapButton.interactable = true;
            }

            // Bonus levels can't be restarted from this popup.
            if (_pouSmash.LevelController.IsBonusLevel())
            {
                RestartButton.interactable = false;
            }
            else
            {
                RestartButton.interactable = true;
            }


            _dontchangeVolume = true;
            _menuButtonClicked = false;
            _worldButtonClicked = false;
            // Open adds this handler every time, so it is removed both in OnDisable and in
            // OnClosed. Removing a handler that is not attached does nothing in C#, so the two
            // removals can't fail.
            GamePanelView.GamePausedEvent += GamePanelViewOnGamePausedEvent;
            MenuButtonImage.sprite = StoryEpisodeMapTexture;

            _effectStatus = _pouSmash.AudioController.EffectsStatus == EffectStatus.On;
            _musicStatus = _pouSmash.AudioController.MusicStatus == MusicStatus.On;

            // A slider shows 0 while its channel is off, even if a nonzero volume is stored, so
            // the slider matches the off icon.
            EffectsVolumeSlider.value = _pouSmash.AudioController.EffectsStatus == EffectStatus.Off
                ? 0
                : _pouSmash.AudioController.GetEffectsVolume();
            MusicVolumeSlider.value = _pouSmash.AudioController.MusicStatus == MusicStatus.Off
                ? 0
                : _pouSmash.AudioController.GetMusicVolume();

            if (_pouSmash.AudioController.MusicStatus == MusicStatus.On)
            {
                MusicOnIcon.SetActive(true);
                MusicOffIcon.SetActive(false);
            }
            else
            {
                MusicOnIcon.SetActive(false);
                MusicOffIcon.SetActive(true);
            }

            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                EffectsOnIcon.SetActive(true);
                EffectsOffIcon.SetActive(false);
            }
            else
            {
                EffectsOnIcon.SetActive(false);
                EffectsOffIcon.SetActive(true);
            }
        }

        public void OnDisable()
        {
            // Mirrors the subscription and the multiple-press change made in Open, so a popup that
            // is disabled without going through Close leaves neither behind.
            GamePanelView.GamePausedEvent -= GamePanelViewOnGamePausedEvent;
            CreaButton.EnableMultiplePress(true);
        }

        /// <summary>
        /// Closing on unpause is how the popup leaves after Resume: OnResumeButtonClick only shows
        /// the countdown UI and does not close anything itself.
        /// </summary>
        private void GamePanelViewOnGamePausedEvent(bool isPaused)
        {
            if (!isPaused)
            {
                Nav.Popup.Close(ContentType.PausePopupView);
            }
        }

        protected override void Close()
        {
            // After Resume the enemy clock is unpaused and the popup closes at once. On any other
            // path the same steps wait for the zero-delay transition animation's callback, and
            // base.Close(false) is used there.
            if (!_resumeButttonClicked)
            {
                _pouSmash.TransitionAnimationController.PlayAnimation(0f, delegate
                {
                    _pouSmash.TimeKeeper.Clock("Enemy").paused = false;
                    base.Close(false); 
                    CreaButton.EnableMultiplePress(true);
                });
            }
            else
            {
                _pouSmash.TimeKeeper.Clock("Enemy").paused = false;
                base.Close();
                CreaButton.EnableMultiplePress(true);
            }
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            // Clears every per-visit flag and restores the pause layout, so the next Open starts
            // on the pause buttons and not on the countdown.
            _restartButtonClicked = false;
            _resumeButttonClicked = false;
            GamePanelView.GamePausedEvent -= GamePanelViewOnGamePausedEvent;
            PauseUI.gameObject.SetActive(true);
            WorldButtonObject.SetActive(true);
            CountDownUI.gameObject.SetActive(false);
        }

        protected override void OnOpened()
        {
            base.OnOpened();

            // Undone with SetPauseStatus(false) and SetSmashStatus(false) by the restart and
            // map-return handlers once their finish request succeeds.
            _pouSmash.GamePanelView.SetPauseStatus(true);
            SmashController.Instance.SetSmashStatus(true);

            PauseUI.gameObject.SetActive(true);
            WorldButtonObject.SetActive(true);
            CountDownUI.gameObject.SetActive(false);
        }

        #endregion

        #region public methods

        public void OnResumeButtonClick()
        {
            _resumeButttonClicked = true;
            // Swaps the pause buttons for the countdown UI. The popup stays open until
            // GamePausedEvent reports false.
            PauseUI.gameObject.SetActive(false);
            WorldButtonObject.SetActive(false);
            CountDownUI.gameObject.SetActive(true);
        }

        public void OnRestartButtonClick()
        {
            // The restart runs only after the ad flow, so an interstitial may show before the run
            // is sent as finished.
            ShowAdOperations(delegate
           {
               // If Restart is tapped again while the first request is pending, the second action
               // returns here and no second finish request goes out.
               if (_restartButtonClicked)
               {
                   return;
               }

               _restartButtonClicked = true;
               // Resets the death counter so the restarted level starts from zero deaths.
               _pouSmash.LevelController.DeadCountInSameLevel = 0;

               if (GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Story)
               {
                   // Story restart is reported as a failed level. The report carries the level id,
                   // episode, extra chi reward, slot spells serialized as JSON, base health cast
                   // to int, and the shield's remaining health, or -1 when no shield is active.
                   LogicRequestHelper.FinishLevel(PouSmashLibrary.Data.Helpers.Enums.LevelResults.Fail,
                       _pouSmash.LevelController.CurrentLevel.id, (int)_pouSmash.LevelController.Episode,
                       _pouSmash.ChiEnergyController.GetExtraChiEnergyReward(),
                       JsonConvert.SerializeObject(_pouSmash.CommonUiController.GetAssignedSlotSpells()),
                       (int)_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth,
                       _pouSmash.GamePanelView.ShieldView.CurrentShield == null
                           ? -1
                           : _pouSmash.GamePanelView.ShieldView.CurrentShield.RemainingHealth,
                       OnFinishLevelByRestartRequestFinished);
               }
               else if (GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Survival)
               {
                   // Survival restart reports score, wave number, chi gained from bonuses, the
                   // slot spells as JSON, and the shield health, with -1 when there is no shield.
                   // If the game type is neither Story nor Survival, no request is sent.
                   LogicRequestHelper.FinishSurvival(PouSmash.Instance.GamePanelView.SurvivalManager.Score,
                       PouSmash.Instance.GamePanelView.SurvivalManager.WaveNo,
                       PouSmash.Instance.ChiEnergyController.GainedChiEnergyFromBonus,
                       JsonConvert.SerializeObject(_pouSmash.CommonUiController.GetAssignedSlotSpells()),
                       _pouSmash.GamePanelView.ShieldView.CurrentShield == null
                           ? -1
                           : _pouSmash.GamePanelView.ShieldView.CurrentShield.RemainingHealth,
                       OnFinishSurvivalByRestartRequestFinished);
               }
           });
        }

        private void OnFinishLevelByRestartRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // Status code 0 only re-arms the restart guard. Nothing else changes, and the player
            // stays in the pause popup.
            if (response.StatusCode == 0)
            {
                _restartButtonClicked = false;
                return;
            }

            if (response.StatusCode == 200)
            {
                // Records the failure locally with the play time, the int base health and the
                // civilian-click flag, then tears down the run and clears spawned enemies.
                _pouSmash.LevelController.LevelFailed(_pouSmash.LevelController.LevelPlayedTime,
                    (int)_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth,
                    _pouSmash.GamePanelView.IsCivilianClicked);
                _pouSmash.GamePanelView.FinishGame();
                _pouSmash.GamePanelView.DestroyAllChildrenOnEnemySpawnContainer();

                // The popup closes half a second later. PopupOnClosed is subscribed just before
                // the close, so it catches that close and starts the new run.
                _pouSmash.DoAfterGivenTime(0.5f, delegate
                {
                    Nav.Popup.Closed += PopupOnClosed;
                    Nav.Popup.Close(ContentType.PausePopupView);
                });
            }
            else
            {
                // Any status other than 0 or 200 only logs an error, and the restart guard stays
                // set.
                Debug.LogError("OnFinishLevelRequestFinished FAILED !!!!!");
            }
        }

        private void OnFinishSurvivalByRestartRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                _restartButtonClicked = false;
                return;
            }

            if (response.StatusCode == 200)
            {
                // Survival restart skips DestroyAllChildrenOnEnemySpawnContainer and LevelFailed.
                // It records the survival end with the current score and finishes the game.
                _pouSmash.LevelController.SurvivalEnded(PouSmash.Instance.GamePanelView.SurvivalManager.Score);
                _pouSmash.GamePanelView.FinishGame();

                Nav.Popup.Closed += PopupOnClosedFromSurvivalRestart;
                // CloseAndDo closes the open popups first. The pause popup is then closed
                // explicitly inside its callback, and that close raises the Closed event the new
                // handler waits for.
                Nav.Popup.CloseAndDo(delegate
                                 {
                                     Nav.Popup.Close(ContentType.PausePopupView);
                                 });

            }
            else
            {
                Debug.LogError("OnFinishSurvivalRequestFinished FAILED !!!!!");
            }
        }

        private void PopupOnClosedFromSurvivalRestart(ContentType contentType)
        {
            // Removes itself on the first Closed event of any popup, and acts only when that popup
            // was the pause popup.
            Nav.Popup.Closed -= PopupOnClosedFromSurvivalRestart;
            if (contentType != ContentType.PausePopupView)
            {
                return;
            }

            // Marks the run as a restart, resumes pause, smash, buttons and enemy clock, then
            // starts survival again through the component on the GameTypeSelectionPopup
            // definition.
            _pouSmash.LevelController.IsSurvivalLevelRestarted = true;
            _pouSmash.GamePanelView.SetPauseStatus(false);
            SmashController.Instance.SetSmashStatus(false);
            _pouSmash.CommonUiController.ArrangeGameButtons(true);
            _pouSmash.TimeKeeper.Clock("Enemy").paused = false;
            GameTypeSelectionPopupView gameTypeSelectionPopupView = Nav.Popup.Definitions[ContentType.GameTypeSelectionPopup].GetComponent<GameTypeSelectionPopupView>();
            gameTypeSelectionPopupView.LoadSurvival();

        }

        void PopupOnClosed(ContentType contentType)
        {
            // Like the survival handler, this one detaches after one Closed event whatever popup
            // closed. It restarts the story level with StartGame only for the pause popup.
            Nav.Popup.Closed -= PopupOnClosed;
            if (contentType != ContentType.PausePopupView)
            {
                return;
            }

            PouSmash.Instance.GamePanelView.SetPauseStatus(false);
            SmashController.Instance.SetSmashStatus(false);
            PouSmash.Instance.CommonUiController.ArrangeGameButtons(true);
            PouSmash.Instance.TimeKeeper.Clock("Enemy").paused = false;
            PouSmash.Instance.GamePanelView.StartGame();
        }


        public void OnReturnMainMenuButtonClick()
        {
           // The map choice is made here, before the ad and the request, because OnWorldMapOpened
           // reads _menuButtonClicked only after the finish response arrives.
           _worldButtonClicked = false;
           _menuButtonClicked = true;
           ShowAdOperations(delegate
                            {
                                // The bonus check comes first because a bonus level is also a
                                // Story game: it sends FinisBonusLevel with only the slot spells,
                                // and the general Story branch is skipped.
                                if (GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Story && _pouSmash.LevelController.IsBonusLevel())
                                {
                                    LogicRequestHelper.FinisBonusLevel(
                                        JsonConvert.SerializeObject(_pouSmash.CommonUiController.GetAssignedSlotSpells()),
                                        OnFinishLevelRequestFinished);
                                }
                                else if (GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Story)
                                {
                                    LogicRequestHelper.FinishLevel(PouSmashLibrary.Data.Helpers.Enums.LevelResults.Fail,
                                        _pouSmash.LevelController.CurrentLevel.id, (int)_pouSmash.LevelController.Episode,
                                        _pouSmash.ChiEnergyController.GetExtraChiEnergyReward(),
                                        JsonConvert.SerializeObject(_pouSmash.CommonUiController.GetAssignedSlotSpells()),
                                        (int)
                                            _pouSmash.CommonUiController.BaseHealthController
                                                .CurrentBaseHealth,
                                        _pouSmash.GamePanelView.ShieldView.CurrentShield == null
                                            ? -1
                                            : _pouSmash.GamePanelView.ShieldView.CurrentShield.RemainingHealth,
                                        OnFinishLevelRequestFinished);
                                }
                                else if (GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Survival)
                                {
                                    LogicRequestHelper.FinishSurvival(PouSmash.Instance.GamePanelView.SurvivalManager.Score,
                                        PouSmash.Instance.GamePanelView.SurvivalManager.WaveNo,
                                        PouSmash.Instance.ChiEnergyController.GainedChiEnergyFromBonus,
                                        JsonConvert.SerializeObject(_pouSmash.CommonUiController.GetAssignedSlotSpells()),
                                        _pouSmash.GamePanelView.ShieldView.CurrentShield == null
                                            ? -1
                                            : _pouSmash.GamePanelView.ShieldView.CurrentShield.RemainingHealth,
                                        OnfinishSurvivalRequestFinished);
                                }

                            });
        }

        private void OnFinishLevelRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // A zero status code returns without any change, so the player stays paused in the
            // popup and can choose again.
            if (response.StatusCode == 0)
            {
                return;
            }

            if (response.StatusCode == 200)
            {
                // Bonus levels are not recorded as failed. Only the game teardown below runs for
                // them.
                if (!_pouSmash.LevelController.IsBonusLevel())
                {
                    _pouSmash.LevelController.LevelFailed(_pouSmash.LevelController.LevelPlayedTime,
                        (int)_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth, _pouSmash.GamePanelView.IsCivilianClicked);
                }
                
                _pouSmash.GamePanelView.FinishGame();
                _pouSmash.GamePanelView.DestroyAllChildrenOnEnemySpawnContainer();

                // Opened is subscribed before ChangePanel so that the handler is attached when the
                // map panel reports it has opened.
                Nav.Popup.CloseAndDo(delegate
                                     {
                                         Nav.Panel.Opened += OnWorldMapOpened;
                                         Nav.Panel.ChangePanel(ContentType.MapPanel);
                                         _pouSmash.GamePanelView.SetPauseStatus(false);
                                         SmashController.Instance.SetSmashStatus(false);
                                     });
            }
            else
            {
                Debug.LogError("OnFinishLevelRequestFinished FAILED !!!!!");
            }
        }


        /// <summary>
        /// Survival counterpart of OnFinishLevelRequestFinished. It also passes the current episode
        /// and score to CheckSurvivalHighScore before finishing the game.
        /// </summary>
        private void OnfinishSurvivalRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                return;
            }

            if (response.StatusCode == 200)
            {
                _pouSmash.GamePanelView.DestroyAllChildrenOnEnemySpawnContainer();
                _pouSmash.LevelController.SurvivalEnded(PouSmash.Instance.GamePanelView.SurvivalManager.Score);

                _pouSmash.UserData.UserProgress.CheckSurvivalHighScore((int)_pouSmash.LevelController.Episode, _pouSmash.GamePanelView.SurvivalManager.Score);

                _pouSmash.GamePanelView.FinishGame();
                Nav.Popup.CloseAndDo(delegate
                                     {
                                         Nav.Panel.Opened += OnWorldMapOpenedSurvival;
                                         Nav.Panel.ChangePanel(ContentType.MapPanel);
                                         _pouSmash.GamePanelView.SetPauseStatus(false);
                                         SmashController.Instance.SetSmashStatus(false);
                                    });
            }
            else
            {
                Debug.LogError("OnFinishSurvivalRequestFinished FAILED !!!!!");
            }
        }

        private void OnWorldMapOpened(ContentType contentType)
        {
            // This handler stays attached until a MapPanel open arrives. Opens of other panels are
            // ignored without unsubscribing.
            if (contentType != ContentType.MapPanel)
            {
                return;
            }
            Nav.Panel.Opened -= OnWorldMapOpened;

            if (_menuButtonClicked)
            {
                _pouSmash.MapPanelView.ShowEpisodeMap();
            }
            else
            {
                _pouSmash.MapPanelView.ShowEarthMap();
            }
        }

        /// <summary>
        /// Unlike OnWorldMapOpened, this handler detaches on the first panel open of any type, then
        /// acts only if that panel was the MapPanel.
        /// </summary>
        private void OnWorldMapOpenedSurvival(ContentType contentType)
        {
            Nav.Panel.Opened -= OnWorldMapOpenedSurvival;
            if (contentType != ContentType.MapPanel)
            {
                return;
            }

            if (_menuButtonClicked)
            {
                _pouSmash.MapPanelView.ShowEpisodeMap();
            }
            else
            {
                // Leaving survival for the earth map switches the current game type back to Story
                // before the map is shown.
                GamePanelView.CurrentGameType = PouSmashLibrary.Data.Helpers.Enums.GameTypes.Story;
               _pouSmash.MapPanelView.ShowEarthMap();
            }
        }


        /// <summary>
        /// The flags are set after OnReturnMainMenuButtonClick, overriding its _menuButtonClicked =
        /// true, so the later map handler shows the earth map. Example: the World button leads to
        /// _menuButtonClicked false and then ShowEarthMap.
        /// </summary>
        public void OnWorldButtonClick()
        {
            OnReturnMainMenuButtonClick();
            _worldButtonClicked = true;
            _menuButtonClicked = false;
        }

        public void OnMusicButtonClick()
        {
			// A toggle jumps the slider to full (1) or to 0. It then stores the new state as the
			// enum cast from 1 or 0.
			_musicStatus = !_musicStatus;
            if (_musicStatus)
            {
                MusicOnIcon.SetActive(true);
                MusicOffIcon.SetActive(false);
                MusicVolumeSlider.value = 1;
            }
            else
            {
                MusicOnIcon.SetActive(false);
                MusicOffIcon.SetActive(true);
                MusicVolumeSlider.value = 0;
            }

            // Setting the slider value above may also call SetMusicVolume, which sets MusicStatus
            // from the volume. This line then writes the toggled state last.
            _pouSmash.AudioController.MusicStatus = (MusicStatus) (_musicStatus ? 1 : 0);
        }

        public void OnEffectButtonClick()
        {
            // Same toggle pattern as music: the icons flip, the slider goes to 1 or 0, and
            // EffectsStatus is written last as the enum cast from 1 or 0.
            _effectStatus = !_effectStatus;
            if (_effectStatus)
            {
                EffectsOnIcon.SetActive(true);
                EffectsOffIcon.SetActive(false);
                EffectsVolumeSlider.value = 1;
            }
            else
            {
                EffectsOnIcon.SetActive(false);
                EffectsOffIcon.SetActive(true);
                EffectsVolumeSlider.value = 0;
            }

            _pouSmash.AudioController.EffectsStatus = (EffectStatus) (_effectStatus ? 1 : 0);
        }

        public void SetEffectsVolume()
        {
            // Swallows one call after Open, then clears the flag. The flag is shared with
            // SetMusicVolume, so only one of the two handlers is skipped.
            if (_dontchangeVolume)
            {
                _dontchangeVolume = false;
                return;
            }

            _effectsVolume = EffectsVolumeSlider.value;
            _pouSmash.AudioController.SetEffectsVolume(_effectsVolume);
            // The status follows the slider. For example, 0.05 sets volume 0.05 and turns effects
            // Off, while 0.1 or 0.5 keeps them On because the test is strictly below 0.1.
            if (_effectsVolume < 0.1f)
            {
                EffectsOnIcon.SetActive(false);
                EffectsOffIcon.SetActive(true);
                _pouSmash.AudioController.EffectsStatus = EffectStatus.Off;
            }
            else
            {
                EffectsOnIcon.SetActive(true);
                EffectsOffIcon.SetActive(false);
                _pouSmash.AudioController.EffectsStatus = EffectStatus.On;
            }
        }

        public void SetMusicVolume()
        {
            if (_dontchangeVolume)
            {
                _dontchangeVolume = false;
                return;
            }

            _musicVolume = MusicVolumeSlider.value;
            _pouSmash.AudioController.SetMusicVolume(_musicVolume);
            // The test here includes the threshold: 0.1 turns music Off, while 0.3 turns it On.
            if (_musicVolume <= 0.1f)
            {
                MusicOnIcon.SetActive(false);
                MusicOffIcon.SetActive(true);
                _pouSmash.AudioController.MusicStatus = MusicStatus.Off;
            }
            else
            {
                MusicOnIcon.SetActive(true);
                MusicOffIcon.SetActive(false);
                _pouSmash.AudioController.MusicStatus = MusicStatus.On;

                // Raising the volume from off restarts the game music if its source is not
                // playing.
                if (!_pouSmash.AudioController.GameMusicAudioSource.isPlaying)
                {
                    _pouSmash.AudioController.PlayGameMusic();
                }

            }
        }
        #endregion

         /// <summary>
         /// The stored action runs at once, with no ad, when the interstitial requirements are not
         /// met or when neither ad network has an interstitial ready.
         /// </summary>
         public void ShowAdOperations(Action actionToInvoke = null)
        {
            _actionToInvokeAfterAd = actionToInvoke;
             var hasChartboostInt = _pouSmash.GalriTroController.HasInterstitial(CBLocation.LevelComplete);
             var hasUnityInt = _pouSmash.GalriTroController.HasInterstitial(UnityAdsPlacements.video);
            if (_pouSmash.GalriTroController.CheckAllAdRequirements(AdTypes.Interstitials) && (hasChartboostInt || hasUnityInt))
            {
                
                // The AdStarted handler is attached before ShowAd, so a start event raised during
                // the call is still caught.
                _pouSmash.GalriTroController.AdStarted += GalriTroController_InsterstitalAdStarted;

                // Chartboost's LevelComplete location is preferred when both networks have an
                // interstitial. Otherwise the Unity Ads video placement is used.
                if (hasChartboostInt)
                {
                    _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, CBLocation.LevelComplete,
                                                     GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Story
                                                         ? AdSource.ChartboostStory
                                                         : AdSource.ChartboostSurvival);
                }
                else
                {
                    _pouSmash.GalriTroController.ShowAd(AdTypes.Interstitials, UnityAdsPlacements.video,
                                     GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.Story
                                         ? AdSource.ChartboostStory
                                         : AdSource.ChartboostSurvival);
                }
            }
            else if (_actionToInvokeAfterAd != null)
            {
                _actionToInvokeAfterAd();
                _actionToInvokeAfterAd = null;
            }
        }

        private void GalriTroController_InsterstitalAdStarted(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            // Events for other ad types are ignored, and the handler stays attached until an
            // interstitial event arrives.
            if (adType != AdTypes.Interstitials)
            {
                return;
            }

            _pouSmash.GalriTroController.AdStarted -= GalriTroController_InsterstitalAdStarted;

            // If the ad failed to start, the stored action runs immediately, so Restart or leaving
            // still goes ahead without an ad.
            if (!isSuccessful) 
            {
                if (_actionToInvokeAfterAd != null)
                {
                    _actionToInvokeAfterAd();
                    _actionToInvokeAfterAd = null;
                }

                return;
            }

            // A successful start only moves the wait to AdFinished. The action runs when that
            // event arrives.
            _pouSmash.GalriTroController.AdFinished += GalriTroController_InsterstitalAdFinished;
        }

        private void GalriTroController_InsterstitalAdFinished(AdTypes adType, bool isSuccessful, MediationTypes mediationType)
        {
            if (adType != AdTypes.Interstitials)
            {
                return;
            }

            // Detaches before running the action, so the action fires only for this one ad.
            _pouSmash.GalriTroController.AdFinished -= GalriTroController_InsterstitalAdFinished;
            if (_actionToInvokeAfterAd != null)
            {
                _actionToInvokeAfterAd();
                _actionToInvokeAfterAd = null;
            }
        }
    }
}
