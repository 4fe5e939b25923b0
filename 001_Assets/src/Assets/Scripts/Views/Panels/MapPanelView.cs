/*
 * Runs the map panel, which switches between the island map and the episode map and starts level
 * or survival games from the game-type popup. Open shows the island map unless ReturnFromLevel was
 * set, and then clears that flag. Showing the island map schedules a check one second later that
 * opens at most one prompt: daily reward, push registration, rating or Facebook encouragement.
 * Popup events are hooked while the panel is enabled. Whenever user data arrives, the current
 * episode is set from the player's last played episode.
 */
using System;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Achievements;
using Assets.Scripts.Common;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Map;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Views.Panels
{
    public class MapPanelView : PanelView
    {
        public IslandMapController IslandMapController;
        public RectTransform EpisodeMap;
        public RectTransform TransformMapCanvas;
        [HideInInspector]
        public GameObject ActiveView;
        /// <summary>
        /// Other code sets this before the panel reopens after a level, so that Open goes straight
        /// to the episode map; Open resets it every time.
        /// </summary>
        [HideInInspector]
        public bool ReturnFromLevel;
        public EpisodeTypes SelectedEpisodeType;

        private PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        /// <summary>
        /// Raised by ShowEpisodeMap once ActiveView points at the episode map.
        /// </summary>
        public event System.Action EpisodeScreenLoaded;

        private void Awake()
        {
            // Subscribed in Awake rather than OnEnable, so the episode is still updated while the
            // panel is disabled.
            PouSmash.UserDataReceiveCompleted += ChangeCurrentEpisodeType;
        }

        private void OnEnable()
        {
            RegisterEvents();
        }

        /// <summary>
        /// Fades the main menu audio source and detaches the popup handlers that OnEnable attached.
        /// </summary>
        private void OnDisable()
        {
            _pouSmash.AudioController.FadeOutAudio(_pouSmash.AudioController.MainMenuAudioSource, 1f, 0f);
            UnregisterEvents();
        }

        #region View Methods

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            if (!ReturnFromLevel)
            {
                HideEpisodeMap();
                ShowEarthMap();
            }
            else
            {
                HideEarthMap();
                ShowEpisodeMap();
            }
            ReturnFromLevel = false;

        }
        
        protected override void Close()
        {
            base.Close();
        }
        
        /// <summary>
        /// Runs OnClosed directly after base.Close, so the closed handling has already run by the
        /// time CloseNow returns.
        /// </summary>
        public void CloseNow()
        {
            base.Close();
            OnClosed();
        }

        #endregion
        
        #region Island Map
        
        public void ShowEarthMap()
        {
            IslandMapController.ShowIslandMap();
            ActiveView = IslandMapController.gameObject;
            _pouSmash.ChiEnergyController.gameObject.SetActive(true);
            _pouSmash.CommonUiController.ArrangeCommonUIButtons(true);
            
            // These checks wait one second and use the state at that moment, not the state when
            // the island map was shown.
            MELRETRACoroutineController.DoAfterGivenTime(1f, () =>
            {
                // The comparison uses the enum's underlying values, so every tutorial step up to
                // and including WelcomeTutorialFinished suppresses all prompts.
                if (_pouSmash.TutorialManager.CurrentTutorialStep <= TutorialSteps.WelcomeTutorialFinished)
                {
                    return;
                }
                if (_pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.SurvivalTutorialWalkAround && _pouSmash.UserData.UserProgress.MaxAchievedLevelId == 6)
                {
                    return;
                }
                
                // During the delay the player may have left the island map, switched panels or
                // opened a popup, and any of these cancels the prompts.
                if (ActiveView != IslandMapController.gameObject || Nav.Panel.ActivePanelView.ContentType != ContentType.MapPanel || Nav.Popup.ActivePopupView != null)
                {
                    return;
                }

                bool canOpenDailyRewardPanel = ((DailyRewardPopupView)Nav.Popup.Definitions[ContentType.DailyReward]).CanClaimDailyReward();

                // Each branch returns after it acts, so this order sets the priority and only one
                // prompt appears per visit.
                if (canOpenDailyRewardPanel)
                {
                    Nav.Popup.Open(ContentType.DailyReward);
                    return;
                }

                // The registration flag is read with a default of false. Registration is requested
                // only when the max achieved level is strictly above the configured minimum: with
                // a minimum of 5, level 6 qualifies and level 5 does not.
                if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("NotificationRegistered", false) && _pouSmash.UserData.UserProgress.MaxAchievedLevelId > _pouSmash.Config.allowNotificationMinLevel)
                {
                    _pouSmash.OneSignalController.RegisterForPushNotifications();
                    return;
                }

                if (_pouSmash.CheckRateUsPopupRequirements(_pouSmash.Config.rateUsAfterSessions, _pouSmash.Config.rateUsAfterWinInARow, _pouSmash.Config.rateUsLaterAfterDays))
                {
                    Nav.Popup.OpenPopup(new RatingPopupParams());
                    return;
                }
                
                if (_pouSmash.CheckFacebookEncouragementPopupRequirements(_pouSmash.UserData.PlatformUserId, _pouSmash.Config.fbLoginMinLoginCount, _pouSmash.Config.fbLoginPostponeDay))
                {
                    Nav.Popup.OpenPopup(new FacebookEncouragementPopupParams(_pouSmash.Config.fbLoginChiEnergyReward));
                }
            });
        }

        public void HideEarthMap()
        {
            IslandMapController.HideIslandMap();
            _pouSmash.CommonUiController.ArrangeCommonUIButtons(false);
        }

        #endregion

        #region Episode Map

        public void ShowEpisodeMap()
        {
            // Hides the island map and moves the map item back to local position zero before the
            // episode map is activated.
            HideEarthMap();
            _pouSmash.CommonUiController.BottomButtons.gameObject.SetActive(false);
            _pouSmash.CommonUiController.BackButton.gameObject.SetActive(true);

            _pouSmash.EpisodeController.MapItem.localPosition = Vector3.zero;
            EpisodeMap.gameObject.SetActive(true);
            ActiveView = EpisodeMap.gameObject;
            _pouSmash.AudioController.PlayMapAudio(.4f);
            // Listeners are notified last, after the view, buttons and audio are all in place.
            FireEpisodeScreenLoaded();
        }

        public void HideEpisodeMap()
        {
            _pouSmash.AudioController.FadeOutorInMapAtmosphereAudios(false);
            _pouSmash.CommonUiController.BackButton.gameObject.SetActive(false);
            EpisodeMap.gameObject.SetActive(false);
        }

        public void LoadEpisode()
        {
            GamePanelView.CurrentGameType = GameTypes.Level;
            _pouSmash.GetEpisodeEnemies();
            // The handler is attached before Close, so it is already in place however Close raises
            // Closed. It ignores other popups and detaches itself at the first matching close.
            Nav.Popup.Closed += GameTypeSelection_OnClosed;
            Nav.Popup.Close(ContentType.GameTypeSelection);
        }
        
        private void GameTypeSelection_OnClosed(ContentType contentType)
        {
            if (contentType != ContentType.GameTypeSelection)
            {
                return;
            }
            
            Nav.Popup.Closed -= GameTypeSelection_OnClosed;
            _pouSmash.MapPanelView.HideEarthMap();
            // Episode loading waits until the game-type popup reports that it has closed.
            _pouSmash.EpisodeController.LoadEpisode();
        }

        public void LoadSurvival()
        {
            GamePanelView.CurrentGameType = GameTypes.Survival;
            _pouSmash.GetEpisodeEnemies();
            _pouSmash.MapPanelView.HideEarthMap();            
            Nav.Popup.Close(ContentType.GameTypeSelection);
            // The survival level opens 0.05 s after the close call, without waiting for the Closed
            // event.
            _pouSmash.DoAfterGivenTime(.05f, () =>
            {
                _pouSmash.LevelController.OpenSurvivalLevel();
            });
        }

        #endregion

        public void ShowStoreScreen()
        {
            Nav.Popup.Open(ContentType.Store);
        }

        public void ShowGameTypeSelection()
        {
            _pouSmash.AudioController.PlaySpecialButtonAudio(ButtonType.SmashButton);
            Nav.Popup.Open(ContentType.GameTypeSelection);

            // Switches the map canvas off and turns it back on after the next fixed update, so it
            // is hidden for that short gap while the popup opens.
            TransformMapCanvas.GetComponent<Canvas>().enabled = false;
            MELRETRACoroutineController.DoAfterFixedUpdate(() => TransformMapCanvas.GetComponent<Canvas>().enabled = true);
        }

        #region Event Methods        
        
        private void RegisterEvents()
        {
            Nav.Popup.Opened += Popup_Opened;
            Closing += Popup_Closing;
        }

        private void UnregisterEvents()
        {
            Nav.Popup.Opened -= Popup_Opened;
            Closing -= Popup_Closing;
        }

        private void Popup_Opened(ContentType contentType)
        {
            if (contentType != ContentType.ChiEnergy)
            {
                return;
            }
        }

        private void Popup_Closing(ContentType contentType)
        {
            if (contentType != ContentType.ChiEnergy)
            {
                return;
            }
        }
        
        private void FireEpisodeScreenLoaded()
        {
            if (EpisodeScreenLoaded != null)
            {
                EpisodeScreenLoaded();
            }
        }

        private void ChangeCurrentEpisodeType()
        {
            EpisodeController episodeController = _pouSmash.EpisodeController;
            // A last played id of 0 or less maps to episode 1. Larger ids are cast to byte, which
            // wraps in an unchecked context, so 257 would become 1.
            episodeController.CurrentEpisode = (EpisodeTypes) (_pouSmash.UserData.UserProgress.LastPlayedEpisodeId <= 0 ? 1 : (byte) _pouSmash.UserData.UserProgress.LastPlayedEpisodeId);
        }

        #endregion
    }
}
