/*
 * Runs the game's startup chain and holds the game data built from the server configuration.
 * StartGame checks server status, then the client version, then fetches and parses the config,
 * shows the user agreement, and logs in or registers. After login it downloads and loads the
 * episode asset bundles, optionally plays the intro, and opens the map. Each step continues from a
 * request callback or a UI event handler, and most handlers unsubscribe themselves so they run
 * once. Static events report the stages to other components. The same singleton also handles
 * Facebook account conversion and decides when the notification, rate-us and Facebook
 * encouragement popups may appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Raldadex.GalriTro;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Achievements;
using Assets.Scripts.Analytics;
using Assets.Scripts.Common;
using Assets.Scripts.Constants;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.ConfigData;
using Assets.Scripts.DTOs.Enemy;
using Assets.Scripts.DTOs.FinishSurvivalData;
using Assets.Scripts.DTOs.ShieldData;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Map;
using Assets.Scripts.Helpers.Requests.Common;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Requests.Social;
using Assets.Scripts.Helpers.Requests.User;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.OneSignalPush;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Views.Panels;
using Assets.Scripts.Views.Popups;
using static AssetBundleVersioning;
using BestHTTP;
using BestHTTP.Extensions;
using Chronos;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PouSmashLibrary.Data;
using PouSmashLibrary.Data.Helpers.Enums;
using PouSmashLibrary.Data.Spell;
using GeneralInfoDTO = PouSmashLibrary.Data.GeneralInfoDto<Config>;
using UnityEngine;
using JsonReader = LitJson.JsonReader;

namespace Assets.Scripts
{
    /// <summary>
    /// Scene singleton through Instance; most members assume Config and UserData have been filled
    /// by the startup chain before they are called.
    /// </summary>
    public class PouSmash : MonoBehaviour
    {
        /// <summary>
        /// Raised by both registration callbacks: false with an empty id when the response status
        /// is 0, true with the new id on status 200.
        /// </summary>
        public static event Action<bool, string> RegistrationCompleted;
        /// <summary>
        /// Raised false with an empty id when the login response has status 0, and true only from
        /// CompleteLoginProcess, so success is reported after assets are loaded and any intro has
        /// finished, not when the server answers.
        /// </summary>
        public static event Action<bool, string> AuthenticationCompleted;
        public static event Action UserDataReceiveCompleted;
        /// <summary>
        /// Within this class it is raised only with true, from a 200 version-info response.
        /// </summary>
        public static event Action<bool> ClientVersionInfoCheckCompleted;
        /// <summary>
        /// Raised with the success flag as soon as the config response arrives, before any of its
        /// data is parsed.
        /// </summary>
        public static event Action<bool> ConfigDataReceiveCompleted;
        public static event Action DataDeserializationCompleted;
        public static event Action StartAssetBundlesDownload;

        /// <summary>
        /// Arguments are success, whether the server said the account was already converted, and
        /// the Facebook user id held by SocialController.
        /// </summary>
        public static event Action<bool, bool, string> ConvertAccountToFacebookCompleted;

        public static event Action<bool> OverrideAccountToFacebookCompleted;

        public static event Action<bool> OverrideFacebookToAccountCompleted;

        /// <summary>
        /// Assigned in Awake, so other components can reach it from their own Start.
        /// </summary>
        public static PouSmash Instance { get; set; }

        /// <summary>
        /// Set to true in CompleteLoginProcess; nothing in this class sets it back to false.
        /// </summary>
        public static bool IsUserLoggedIn;
        private static System.Globalization.CultureInfo _userCultereInfo;

        /// <summary>
        /// The culture is built from the language code current at the first read and then cached
        /// for the rest of the run.
        /// </summary>
        public static System.Globalization.CultureInfo UserCultereInfo
        {
            get
            {
                return _userCultereInfo ?? (_userCultereInfo = new System.Globalization.CultureInfo(LocalizationManager.CurrentLanguageCode, false));
            }
        }

        private static System.Globalization.CultureInfo _englishCultereInfo;

        /// <summary>
        /// Cached the same way, but always for the fixed "en" culture.
        /// </summary>
        public static System.Globalization.CultureInfo EnglishCultereInfo
        {
            get
            {
                return _englishCultereInfo ?? (_englishCultereInfo = new System.Globalization.CultureInfo("en", false));
            }
        }

        public GeneralInfoDto GeneralInfo;
        /// <summary>
        /// The clientConfigData part of the parsed config; every Get* data method reads from it, so
        /// it must be set before DeserializeDatas runs.
        /// </summary>
        public Config Config;
        public HomeBase HomeBase;
        public Dictionary<EpisodeTypes, EpisodeDTO> Episodes { get; set; }
        public Dictionary<EnemyType, Assets.Scripts.DTOs.Enemy.Enemy> Enemies { get; set; }
        /// <summary>
        /// Read from ObscuredPrefs and increased by one on each successful login; the popup checks
        /// compare against it.
        /// </summary>
        public int SessionCount { get; set; }
        public Assets.Scripts.DTOs.UserDatas.UserData UserData { get; set; }
        public FinishLevelDataDTO FinishLevelData;
        public FinishSurvivalDataDTO FinishSurvivalData;
        /// <summary>
        /// Subset of Enemies for the current episode, rebuilt by GetEpisodeEnemies.
        /// </summary>
        public Dictionary<EnemyType, global::Assets.Scripts.DTOs.Enemy.Enemy> EpisodeEnemies;
        /// <summary>
        /// The wave list of the level last prepared by GetEpisodeLevelWaves or
        /// GetEpisodeBonusLevelWaves.
        /// </summary>
        public List<Wave> EpisodeLevelWaves;
        public Dictionary<int, LevelDTO> Levels;
        public Dictionary<int, BonusLevelDTO> BonusLevels;
        /// <summary>
        /// Cache of waves keyed by level id, then by wave id; only the first map stored for a level
        /// is kept.
        /// </summary>
        public Dictionary<int, Dictionary<int, Wave>> LevelWaves = new Dictionary<int, Dictionary<int, Wave>>();
        public Dictionary<PlayerSkillTypes, Skill> Skills;
        public Dictionary<PlayerSpellTypes, Spell> Spells;
        public Dictionary<int, DTOs.ShieldData.EpisodeShields> EpisodeShields;
        public List<DailyRewardDTO> DailyRewards;
        public List<StoreProductDTO> StoreProducts;
        public List<BaseAchievement> Achievements;
        public Dictionary<EpisodeTypes, ContinueCostDTO[]> PayAndContinueAmounts;
        public Dictionary<EpisodeTypes, int> RewardedVideoAmounts;
        public List<SinglePurchaseAppearPlaceDTO> SinglePurchaseAppearPlaces;

        [HideInInspector]
        public int LastPlayedLevelId;
        /// <summary>
        /// When true, loaded assets lead to the intro cinematic, and CinematicClosed clears it
        /// before CompleteLoginProcess so that the map opens afterwards.
        /// </summary>
        public bool ShowIntro;

        public GamePanelView GamePanelView;
        public CommonUIController CommonUiController;
        public AudioController AudioController;
        public EpisodeController EpisodeController;
        public LevelController LevelController;
        public MapPanelView MapPanelView;
        public IslandMapController IslandMapController;
        public AssetBundleController AssetBundleController;
        public ChiEnergyController ChiEnergyController;
        public PurchaseController PurchaseController;
        public GeneralSpriteHandler GeneralSpriteHandler;
        public GalriTroController GalriTroController;
        public BranchController BranchController;
        public OneSignalController OneSignalController;
        public SpecialLevelObjectsManager SpecialObjectsController;
        public AchievementController AchievementController;
        public TutorialManager TutorialManager;
        public TransitionAnimationController TransitionAnimationController;
        public Timekeeper TimeKeeper;

        [HideInInspector]
        public SocialController SocialController;

        /// <summary>
        /// Raw config text kept so GetAchievements can parse it again with Newtonsoft instead of
        /// the typed LitJson DTO.
        /// </summary>
        private string _configJsonData;
        /// <summary>
        /// Kept so LoginRequestSuccessful can read the body after the callback hands over.
        /// </summary>
        private HTTPResponse _loginRequestResponse;
        /// <summary>
        /// Time of the last pause, compared on resume in OnApplicationPause.
        /// </summary>
        private DateTime _lastUnfocusedTime;
        /// <summary>
        /// Set only by the Facebook registration callback and cleared by the next successful login,
        /// which then shows the user-name popup before downloading bundles.
        /// </summary>
        private bool _isRegisteredWithFacebook;
        private bool _checkInternetConnection;
        private bool _previousChiBarStatus;

        private float _pingStartTime;
        private const float _pingResponseMaxSeconds = 1f;
        private Ping _ping;
        private Coroutine _checkNetworkConnectionCoroutine;

        /// <summary>
        /// Instance is set here and not in Start because Unity runs every Awake in a scene before
        /// any Start.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            SocialController = SocialController.Initialize();

            Debug.LogWarning("Current Language -> " + LocalizationManager.CurrentLanguage);

            _isRegisteredWithFacebook = false;
            _checkInternetConnection = true;
        }

        /// <summary>
        /// Registers the OneSignal permission observer, targets 60 frames per second, and keeps the
        /// screen from dimming.
        /// </summary>
        private void Start()
        {
            OneSignal.permissionObserver += OneSignal_permissionObserver;
            Application.targetFrameRate = 60;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// On pause it stores the time; on resume, an absence of 15 whole minutes or more reopens
        /// the loading scene so the startup chain runs again.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                _lastUnfocusedTime = PousmashUtil.PouSmashDateTimeNow;
            }
            else
            {
                // TotalMinutes is truncated by the int cast, so 14 minutes 59 seconds gives 14 and
                // keeps the session, while exactly 15 minutes reloads.
                if ((int)PousmashUtil.PouSmashDateTimeNow.Subtract(_lastUnfocusedTime).TotalMinutes >= 15)
                    LoadingController.Instance.OpenLoadingScene();
            }
        }

        /// <summary>
        /// Entry point of the startup chain; everything else follows from request callbacks.
        /// </summary>
        public void StartGame()
        {
            GetServerStatusInfo();
        }

        /// <summary>
        /// Quitting during a level grants pending chi energy and reports the level as Failed,
        /// carrying the current slot spells as JSON, the base health, and the shield health, which
        /// is -1 when no shield is active.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (GamePanelView.CurrentGameState == GameStates.InGame)
            {
                ChiEnergyController.SendAddChiEnergyRequest();

                LogicRequestHelper.FinishLevel(LevelResults.Failed, LevelController.CurrentLevel.id, (int)LevelController.Episode,
                    ChiEnergyController.GetExtraChiEnergyReward(),
                    JsonConvert.SerializeObject(CommonUiController.GetAssignedSlotSpells()),
                    (int)CommonUiController.BaseHealthController.CurrentBaseHealth,
                    GamePanelView.ShieldView.CurrentShield == null ? -1 : GamePanelView.ShieldView.CurrentShield.RemainingHealth, OnFinishLevelRequestFinished);
            }
        }

        void OnFinishLevelRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                return;
            }
        }

        /// <summary>
        /// A stored ID logs in directly; without one the server is asked whether this device
        /// already has an account.
        /// </summary>
        public void TryLoginUser()
        {
            if (PlayerPrefs.HasKey("ID"))
            {
                LoginUser();
            }
            else
            {
                CheckUserExist();
            }
        }

        /// <summary>
        /// True only when the key exists and holds 1; any other stored value counts as not shown.
        /// </summary>
        private bool IsUserAgreementShowed()
        {
            if (PlayerPrefs.HasKey("ShowUserAgreement") && PlayerPrefs.GetInt("ShowUserAgreement") == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called after the config is parsed. The agreement popup appears once, and accepting it
        /// stores the flag so later starts skip straight to login.
        /// </summary>
        private void CheckUserAgreement()
        {
            if (IsUserAgreementShowed())
                TryLoginUser();
            else
            {
                Nav.Popup.OpenPopup(new UserAgreementPopupParams(() =>
                {
                    PlayerPrefs.SetInt("ShowUserAgreement", 1);
                    TryLoginUser();
                }));
            }
        }

        /// <summary>
        /// Logs in with the stored ID plus the Android device id; if no ID is stored, it offers
        /// guest or Facebook registration instead.
        /// </summary>
        public void LoginUser()
        {
            if (PlayerPrefs.HasKey("ID"))
            {
                string userId = PlayerPrefs.GetString("ID");
                string deviceUniqueId = GetDeviceUniqueID();

                UserRequestHelper.LoginUser(userId, deviceUniqueId, OnLoginRequestFinished);
            }
            else
            {
                Nav.Popup.OpenPopup(new LoginPopupParams(RegisterGuestUser, RegisterFacebookUser));
            }
        }

        /// <summary>
        /// Starts downloading the bundles of every episode up to the player's highest one. The
        /// handler is subscribed before the downloads start so that each finished bundle is
        /// checked; it unsubscribes itself once everything required is present.
        /// </summary>
        public void DownloadNecessaryAssetBundles()
        {
            // The reached episode is capped at Earth, so bundles are never requested past that
            // episode even if progress goes further.
            EpisodeTypes maxAchievedEpisode = (EpisodeTypes)(byte)Mathf.Min((int)EpisodeTypes.Earth,
                        (int)PousmashUtil.GetMaxReachedEpisode(Instance.UserData.UserProgress.MaxAchievedLevelId));

            AssetBundleController.AssetBundleDownloaded += CheckForNecessaryAssetsAndLoad;

            List<EpisodeTypes> _downloadEpisodeEnums = new List<EpisodeTypes>();

            for (int i = 0; i < (int)maxAchievedEpisode; i++)
            {
                // Episode values start at 1 here, so a capped value of 3 gives the list 1, 2, 3.
                _downloadEpisodeEnums.Add((EpisodeTypes)(int)((byte)(i + 1)));
            }

            AssetBundleController.DownloadEpisodeAssetsAllAtOnce(_downloadEpisodeEnums, true);
            AssetBundleController.PostAssetBundleSizes();
        }

        /// <summary>
        /// The loading popup is closed first; the cinematic is then opened and the map object
        /// activated behind it.
        /// </summary>
        public void ShowIntroVideo()
        {
            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                var cinematicPopupParams = new CinematicPopupParams(CinematicType.Intro);
                // Only the Opened hook is attached here; CinematicOpened attaches the Closed hook,
                // so the close of some earlier popup cannot end the intro.
                Nav.Popup.Opened += CinematicOpened;
                Nav.Popup.OpenPopup(cinematicPopupParams);
                IslandMapController.gameObject.SetActive(true);

            });
        }

        /// <summary>
        /// Ignores every other popup type and unsubscribes after the first match so it runs once.
        /// </summary>
        void CinematicOpened(ContentType contentType)
        {
            if (contentType != ContentType.CinematicView)
                return;

            Nav.Popup.Opened -= CinematicOpened;
            Nav.Popup.Closed += CinematicClosed;
        }

        /// <summary>
        /// After the cinematic closes, it clears ShowIntro so CompleteLoginProcess opens the map
        /// instead of waiting for the intro again.
        /// </summary>
        void CinematicClosed(ContentType contentType)
        {
            if (contentType != ContentType.CinematicView)
                return;

            Nav.Popup.Closed -= CinematicClosed;

            ShowIntro = false;
            CompleteLoginProcess();
        }

        /// <summary>
        /// Final login step. It initializes purchasing, ads with the configured thresholds, and
        /// spells; restores the tutorial step from saved progress; marks the user logged in; and
        /// raises the success event. The map opens only when no intro is pending.
        /// </summary>
        public void CompleteLoginProcess()
        {
            PurchaseController.InitializePurchasing();
            GalriTroController.InitializeAdController(Config.adRequirements.minLevelRequirement, Config.adRequirements.levelFrequency, Config.adRequirements.checkOfferFrequency);
            GamePanelView.InitializeSpells();

            TutorialManager.CurrentTutorialStep = (TutorialSteps)(byte)UserData.UserProgress.MaxAchievedTutorialStep;
            IsUserLoggedIn = true;

            FireLoginCompleted(true, UserData.UserId);

            if (!ShowIntro)
            {
                IslandMapController.gameObject.SetActive(true);

                // If the map is already the active panel, its Opened event will not fire again, so
                // the map step is finished directly.
                if (Nav.Panel.ActiveView != null && Nav.Panel.ActiveView.ContentType == ContentType.MapPanelView)
                {
                    CompleteMapOpenedProcess();
                    return;
                }

                Nav.Panel.Opened += Map_Opened;
                Nav.Panel.Open(ContentType.MapPanelView);
            }
        }

        /// <summary>
        /// Filters for the map panel and unsubscribes so the map setup runs only once per login.
        /// </summary>
        void Map_Opened(ContentType contentType)
        {
            if (contentType != ContentType.MapPanelView)
                return;

            Nav.Panel.Opened -= Map_Opened;

            CompleteMapOpenedProcess();
        }

        /// <summary>
        /// Closes the loading popup, shows chi energy from the user's currency, quietly re-logs a
        /// linked Facebook account with no callback, and starts the tutorial while the step is
        /// below 100.
        /// </summary>
        void CompleteMapOpenedProcess()
        {
            LoadingController.Instance.CloseLoadingPopup();

            ChiEnergyController.CurrentChiEnergyAmount = UserData.UserCurrency.chiEnergy;
            ChiEnergyController.SetVisibilityChiEnergyIndicator(true);
            ChiEnergyController.UpdateChiEnergyText();

            if (!string.IsNullOrEmpty(UserData.PlatformUserId))
            {
                SocialController.LoginWithFacebook(null);
            }

            if ((int)TutorialManager.CurrentTutorialStep < 100)
            {
                InitializeTutorial();
            }
        }

        /// <summary>
        /// Status 0 reports a failed login. A 200 stores the response and continues. Any other
        /// status deletes the stored ID so the next attempt does not reuse it, and offers
        /// registration again.
        /// </summary>
        void OnLoginRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                FireLoginCompleted(false, string.Empty);

                return;
            }

            if (response.StatusCode == 200)
            {
                _loginRequestResponse = response;

                LoginRequestSuccessful();
            }
            else
            {
                PlayerPrefs.DeleteKey("ID");

                Nav.Popup.OpenPopup(new LoginPopupParams(RegisterGuestUser, RegisterFacebookUser));
            }
        }

        public void LoginWithFacebook()
        {
            SocialController.LoginWithFacebook(OnLoginWithFacebookCompleted);
        }

        /// <summary>
        /// A successful Facebook login registers this device together with the Facebook user id; a
        /// failure shows an error popup that leads back to the login popup.
        /// </summary>
        void OnLoginWithFacebookCompleted(bool success)
        {
            if (success)
            {
                string deviceId = GetDeviceUniqueID();

                UserRequestHelper.RegisterUserWithFacebook(deviceId, SocialController.FacebookUserID, OnRegisterWithFacebookRequestFinished);
            }
            else
            {
                OnFacebookLoginFailed();
            }
        }

        void OnFacebookLoginFailed()
        {
            Nav.Popup.OpenPopup(new ErrorPopupParams("Facebook login failed",
                ErrorCodes.LoginFailed, OnFacebookLoginFailedPopupClosed));
        }

        void OnFacebookLoginFailedPopupClosed()
        {
            Nav.Popup.OpenPopup(new LoginPopupParams(RegisterGuestUser, RegisterFacebookUser));
        }

        /// <summary>
        /// Same recovery as a failed Facebook login, with a localized message; closing it reopens
        /// the login popup.
        /// </summary>
        void OnConvertAccountToFacebookRequestFailed()
        {
            Nav.Popup.OpenPopup(new ErrorPopupParams(I2.Loc.ScriptLocalization.Common_Facebook_LoginFailed,
                ErrorCodes.LoginFailed, OnFacebookLoginFailedPopupClosed));
        }

        /// <summary>
        /// Parses the login body twice: once into the typed user DTO, and once as generic JsonData
        /// so the userSkills and userSpells arrays can be deserialized separately.
        /// </summary>
        void LoginRequestSuccessful()
        {
            JsonReader reader = new JsonReader(_loginRequestResponse.DataAsText);
            CommonUiController.LoadingSlider.value = (int)LoginStates.RequestUserData;
            UserDataDTO user = JsonMapper.ToObject<UserDataDTO>(reader);
            JsonData jsonData = JsonMapper.ToObject(_loginRequestResponse.DataAsText);

            user.DeserializeUserSpellsandSkills(jsonData["userSkills"], jsonData["userSpells"]);

            UserData = new Assets.Scripts.DTOs.UserDatas.UserData(user);
            FireUserDataReceiveCompleted();

            Debug.LogWarning("Login Succesfull > " + user.userId);
            // A stored count of 4 gives a SessionCount of 5 for this session, and the new count is
            // written back.
            SessionCount = ObscuredPrefs.GetInt("sessionCount", 0) + 1;
            ObscuredPrefs.SetInt("sessionCount", SessionCount);

            // A fresh Facebook registration asks for a user name first; the download starts only
            // when that popup closes.
            if (_isRegisteredWithFacebook)
            {
                _isRegisteredWithFacebook = false;

                Nav.Popup.OpenPopup(new UpdateUserNamePopupParams(UserData.UserName));
                Nav.Popup.Closed += UpdateUserNamepopup_Closed;
            }
            else
            {
                DownloadNecessaryAssetBundles();
            }
        }

        /// <summary>
        /// Filters by popup type and unsubscribes so the download starts once.
        /// </summary>
        void UpdateUserNamepopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.UpdateUserNamePopup)
                return;

            Nav.Popup.Closed -= UpdateUserNamepopup_Closed;

            DownloadNecessaryAssetBundles();
        }

        /// <summary>
        /// Runs after every downloaded bundle and ignores which one arrived; it checks whether the
        /// whole required set is present. The set is "essentials" plus an enemy, a boss and a
        /// background bundle per episode.
        /// </summary>
        void CheckForNecessaryAssetsAndLoad(string assetBundleName)
        {
            EpisodeTypes maxAchievedEpisode = (EpisodeTypes)(byte)Mathf.Min((int)EpisodeTypes.Earth,
                        (int)PousmashUtil.GetMaxReachedEpisode(UserData.UserProgress.MaxAchievedLevelId));
            List<string> requiredBundleNames = new List<string>();

            requiredBundleNames.Add("essentials");


            for (int i = 0; i < (int)maxAchievedEpisode; i++)
            {
                // The downsized variant appends "_short" to the enemy and boss texture names. With
                // two episodes and downsized bundles the list is essentials,
                // episode1enemytextures_short, episode1bosstextures_short,
                // episode1levelbackgroundtextures, and the same three for episode 2, seven names
                // in all.
                requiredBundleNames.Add(Instance.AssetBundleController.UseDownsizedBundles ? "episode" + (i + 1) + "enemytextures_short" : "episode" + (i + 1) + "enemytextures");
                requiredBundleNames.Add(Instance.AssetBundleController.UseDownsizedBundles ? "episode" + (i + 1) + "bosstextures_short" : "episode" + (i + 1) + "bosstextures");
                requiredBundleNames.Add("episode" + (i + 1) + "levelbackgroundtextures");
            }

            // Until every name is present nothing happens, and the next bundle event checks again.
            if (AssetBundleController.CheckIfMultipleAssetBundlesAreDownloaded(requiredBundleNames))
            {
                MELRETRACoroutineController.StartChildCoroutine(AssetBundleController.GetTotalAssetBundleSize(new List<CreaAssetBundleEditorInformation>()));
                // Unsubscribing here stops later bundle events from loading the assets a second
                // time.
                AssetBundleController.AssetBundleDownloaded -= CheckForNecessaryAssetsAndLoad;

                // The loaded assets then lead either straight to CompleteLoginProcess or to the
                // intro cinematic first.
                if (ShowIntro == false)
                {
                    MELRETRACoroutineController.StartChildCoroutine(AssetBundleController.LoadEpisodeAssetsAllAtOnceAsync(PousmashUtil.GetMaxReachedEpisode(UserData.UserProgress.MaxAchievedLevelId), CompleteLoginProcess));
                }
                else
                {
                    MELRETRACoroutineController.StartChildCoroutine(AssetBundleController.LoadEpisodeAssetsAllAtOnceAsync(PousmashUtil.GetMaxReachedEpisode(UserData.UserProgress.MaxAchievedLevelId), ShowIntroVideo));
                }
            }
        }


        /// <summary>
        /// Registers a guest account tied to the Android device id and platform.
        /// </summary>
        public void RegisterGuestUser()
        {
            var deviceId = GetDeviceUniqueID();
            PlatformTypes platformType = GetPlatformType();

            UserRequestHelper.RegisterUser(deviceId, platformType, OnRegisterRequestFinished);
        }

        public void RegisterFacebookUser()
        {
            LoginWithFacebook();
        }

        /// <summary>
        /// Status 0 reports failure. A 200 stores the new ID, reports success and logs in. Other
        /// statuses are only logged, with no popup.
        /// </summary>
        void OnRegisterRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                FireRegistrationCompleted(false, string.Empty);
                return;
            }

            if (response.StatusCode == 200)
            {
                JsonReader reader = new JsonReader(response.DataAsText);
                RegisterDTO register = JsonMapper.ToObject<RegisterDTO>(reader);

                PlayerPrefs.SetString("ID", register.id);
                FireRegistrationCompleted(true, register.id);
                LoginUser();
            }
            else
            {
                Debug.LogError("OnRegisterRequestFinished FAILED REGISTER!!!!!");
            }
        }

        /// <summary>
        /// Same as guest registration, but it sets the Facebook flag before LoginUser so the login
        /// shows the user-name popup.
        /// </summary>
        void OnRegisterWithFacebookRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                FireRegistrationCompleted(false, string.Empty);
                return;
            }

            if (response.StatusCode == 200)
            {
                JsonReader reader = new JsonReader(response.DataAsText);
                RegisterDTO register = JsonMapper.ToObject<RegisterDTO>(reader);

                PlayerPrefs.SetString("ID", register.id);
                FireRegistrationCompleted(true, register.id);
                _isRegisteredWithFacebook = true;
                LoginUser();
            }
            else
            {
                Debug.LogError("OnRegisterRequestFinished FAILED REGISTER!!!!!");
            }
        }

        /// <summary>
        /// Asks the server by device id whether an account already exists; used when no ID is
        /// stored locally.
        /// </summary>
        public void CheckUserExist()
        {
            string deviceId = GetDeviceUniqueID();

            UserRequestHelper.CheckUserExist(deviceId, OnCheckUserExistRequestFinished);
        }

        void OnCheckUserExistRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // A 200 means the device is known: the returned ID is saved and the login continues.
            // Any other status, including 0, opens the registration choice.
            if (response.StatusCode == 200)
            {
                JsonReader reader = new JsonReader(response.DataAsText);
                RegisterDTO user = JsonMapper.ToObject<RegisterDTO>(reader);
                PlayerPrefs.SetString("ID", user.id);

                LoginUser();
            }
            else
            {
                Nav.Popup.OpenPopup(new LoginPopupParams(RegisterGuestUser, RegisterFacebookUser));
            }
        }

        /// <summary>
        /// Closes any no-internet popup, then downloads the server status JSON. A ServerStatus of 0
        /// continues to the version check, and 1 opens a popup whose retry calls this method again.
        /// Any exception, whether from the network, JSON parsing or a missing field, opens the
        /// no-internet popup and after one second sets it to TryAgain with this method as the
        /// retry.
        /// </summary>
        async void GetServerStatusInfo()
        {
            try
            {
                InternetCheckController.Instance.CloseNoInternetPopup();

                using (var client = new System.Net.WebClient())
                {
                    string responseString = await client.DownloadStringTaskAsync(ClientEnvironmentController.Instance.ServerStatusUrl);
                    var serverStatus = JObject.Parse(responseString);

                    var serverStatusIsOk = serverStatus["ServerStatus"].Value<int>();

                    switch (serverStatusIsOk)
                    {
                        case 0:
                            {
                                GetServerVersionInfo();
                                break;
                            }
                        case 1:
                            {
                                Nav.Popup.Open(new ServerUnderConstructionPopupParams(GetServerStatusInfo), true);
                                break;
                            }
                        case 2:
                            {
                                break;
                            }
                    }
                }
            }
            catch (Exception exception)
            {
                InternetCheckController.Instance.OpenNoInternetPopup();
                MELRETRACoroutineController.DoAfterGivenTime(1f, () =>
                {
                    InternetCheckController.Instance.ChangeInternetCheckState(NoInternetState.TryAgain, GetServerStatusInfo);
                });
            }
        }

        /// <summary>
        /// Posts the client version with Critical priority; the reply carries the version limits
        /// and the release URLs.
        /// </summary>
        void GetServerVersionInfo()
        {
            VelleLor request = new VelleLor(new Uri(ConnectionController.GetServerVersionInfo), HTTPMethods.Post,
                OnGetServerVersionInfoFinished);

            request.AddField("clientVersion", ClientEnvironmentController.Instance.ClientVersion);
            request.SendRequest(GalmeRa.Critical);
        }

        /// <summary>
        /// On 200 it stores the asset bundle and server URLs before validation continues to the
        /// config request; any other status is only logged and the chain stops.
        /// </summary>
        void OnGetServerVersionInfoFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 200)
            {
                JsonReader reader = new JsonReader(response.DataAsText);
                ServerVersionInfoDTO serverVersionInfoDto = JsonMapper.ToObject<ServerVersionInfoDTO>(reader);

                ClientEnvironmentController.Instance.SetReleaseAssetBundleUrl(serverVersionInfoDto.assetBundleUrl);
                ClientEnvironmentController.Instance.SetReleaseServerUrl(serverVersionInfoDto.serverUrl);

                CommonUiController.LoadingSlider.value = (int)LoginStates.GetServerStatusInfo;

                FireClientVersionCheckCompleted(true);

                ValidateClientVersion((float)serverVersionInfoDto.optionalVersion, (float)serverVersionInfoDto.requiredVersion, LoadDefaultData);



            }
            else
            {
                Debug.LogError(response.StatusCode);
            }
        }

        /// <summary>
        /// The client version is parsed with the invariant culture, so "1.5" reads the same on
        /// devices whose locale uses a comma. The required limit is checked first: with client 1.4
        /// and required 1.5 the required-update popup opens; with client 1.5, required 1.2 and
        /// optional 1.6 the optional popup opens. Both popups receive continueAction.
        /// </summary>
        private void ValidateClientVersion(float optionalVersion, float requiredVersion, Action continueAction)
        {
            if (float.Parse(ClientEnvironmentController.Instance.ClientVersion, System.Globalization.CultureInfo.InvariantCulture) < requiredVersion)
            {
                Nav.Popup.OpenPopup(new GameUpdatePopupParams(GameUpdateType.Required, GameUpdatePopup_OnUpdateSelected, continueAction));
            }
            else if (float.Parse(ClientEnvironmentController.Instance.ClientVersion, System.Globalization.CultureInfo.InvariantCulture) < optionalVersion)
            {
                Nav.Popup.OpenPopup(new GameUpdatePopupParams(GameUpdateType.Optional, GameUpdatePopup_OnUpdateSelected, continueAction));
            }
            else
            {
                continueAction.Invoke();
            }

        }

        /// <summary>
        /// Opens the store page returned by PousmashUtil.GetStoreUrl.
        /// </summary>
        void GameUpdatePopup_OnUpdateSelected()
        {
            Application.OpenURL(PousmashUtil.GetStoreUrl().ToString());
        }

        /// <summary>
        /// Reads Android's Settings.Secure "android_id" through JNI using the current Unity
        /// activity's content resolver; this value identifies the device for login, registration
        /// and the existence check.
        /// </summary>
        public static string GetDeviceUniqueID()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
            return secure.CallStatic<string>("getString", contentResolver, "android_id");
        }

        /// <summary>
        /// Always returns Android.
        /// </summary>
        public static PlatformTypes GetPlatformType()
        {
            PlatformTypes platformType = PlatformTypes.Unknown;

            platformType = PlatformTypes.Android;

            return platformType;
        }

        void LoadDefaultData()
        {
            GetConfigData();
        }

        /// <summary>
        /// With fromLocal it parses the "config" text asset from Resources and stops after
        /// deserialization. Otherwise it requests the config from the server, and only that
        /// callback goes on to the user agreement.
        /// </summary>
        void GetConfigData(bool fromLocal = false)
        {
            if (fromLocal)
            {
                TextAsset data = Resources.Load("config") as TextAsset;

                string fileString = data.text;
                Config = JsonMapper.ToObject<GeneralInfoDTO>(fileString).clientConfigData;
                _configJsonData = fileString;

                // Stores device time minus server time; a device at 12:05 reading a server time of
                // 12:00 gives an offset of five minutes.
                PousmashUtil.Difference = DateTime.Now.Subtract(Config.serverTime);

                JsonData jsonData = JsonMapper.ToObject(fileString);

                DeserializeDatas();
            }
            else
            {
                CommonRequestHelper.GetClientConfigData(OnGetClientConfigDataRequestFinished);
            }
        }

        void OnGetClientConfigDataRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // The event is raised with the result before parsing, so listeners hear about a
            // failure too.
            bool successful = response.StatusCode == 200;

            FireConfigDataReceiveCompleted(successful);

            if (successful)
            {
                Config = JsonMapper.ToObject<GeneralInfoDTO>(response.DataAsText).clientConfigData;
                _configJsonData = response.DataAsText;

                // Same offset as in the local branch, taken from the server's config.
                PousmashUtil.Difference = DateTime.Now.Subtract(Config.serverTime);

                CommonUiController.LoadingSlider.value = (int)LoginStates.RequestConfigData;

                // The data must be parsed before CheckUserAgreement, because login and the map
                // rely on it.
                DeserializeDatas();
                CheckUserAgreement();
            }
            else
            {
                Debug.LogError("GetClientConfigData Unsuccess");
            }
        }

        /// <summary>
        /// Fills every data table from Config and then raises the completion event. GetAchievements
        /// depends on _configJsonData, which must already hold the raw text. GetEpisodeEnemies is
        /// not part of this and needs Enemies and Episodes filled first.
        /// </summary>
        void DeserializeDatas()
        {
            GetEnemies();
            GetLevels();
            GetEpisodes();
            GetSkills();
            GetSpells();
            GetHomeBaseData();
            GetEpisodeShields();
            GetDailyRewards();
            GetStoreProducts();
            GetAchievements();
            GetPayAndContinueAmounts();
            GetRewardedVideoAmounts();
            GetSinglePurchaseAppearPlaces();

            FireDataDeserializationCompleted();
            CommonUiController.LoadingSlider.value = (int)LoginStates.DeserializeData;
        }

        public void GetEnemies()
        {
            Enemies = new Dictionary<EnemyType, Assets.Scripts.DTOs.Enemy.Enemy>();

            Enemies = Config.DeserializeEnemyDict();
        }

        /// <summary>
        /// Builds the enemy table for the current episode. Repeated ids are kept once, so an
        /// episode list of 3, 5, 3 gives two entries. An id missing from Enemies throws
        /// KeyNotFoundException.
        /// </summary>
        public void GetEpisodeEnemies()
        {
            EpisodeEnemies = new Dictionary<EnemyType, global::Assets.Scripts.DTOs.Enemy.Enemy>();

            EpisodeDTO episode = Episodes[EpisodeController.CurrentEpisode];

            for (int i = 0; i < episode.episodeEnemies.Count; i++)
            {
                if (!EpisodeEnemies.ContainsKey((EnemyType)episode.episodeEnemies[i]))
                {
                    EpisodeEnemies.Add((EnemyType)episode.episodeEnemies[i], Enemies[(EnemyType)episode.episodeEnemies[i]]);
                }
            }
        }

        public void GetEpisodes()
        {
            Episodes = new Dictionary<EpisodeTypes, EpisodeDTO>();

            Episodes = Config.DeserializeEpisodeDict();
        }

        public void GetLevels()
        {
            Levels = new Dictionary<int, LevelDTO>();

            Levels = Config.DeserializeLevelDict();

            BonusLevels = new Dictionary<int, BonusLevelDTO>();
            BonusLevels = Config.DeserializeBonusLevelDict();
        }

        /// <summary>
        /// EpisodeLevelWaves points at the level's own wave list, and the map is keyed by wave id.
        /// A repeated wave id makes Dictionary.Add throw. A level already cached keeps its first
        /// map.
        /// </summary>
        public void GetEpisodeLevelWaves(int levelId)
        {
            EpisodeLevelWaves = new List<Wave>();

            EpisodeLevelWaves = Levels[levelId].waves;

            Dictionary<int, Wave> range = new Dictionary<int, Wave>();

            for (int i = 0; i < EpisodeLevelWaves.Count; i++)
            {
                range.Add((int)EpisodeLevelWaves[i].wid, EpisodeLevelWaves[i]);
            }

            if (!LevelWaves.ContainsKey(levelId))
            {
                LevelWaves.Add(levelId, range);
            }
        }

        /// <summary>
        /// The bonus level is looked up by the current episode's value; levelId is used only as the
        /// cache key in LevelWaves.
        /// </summary>
        public void GetEpisodeBonusLevelWaves(int levelId)
        {
            EpisodeLevelWaves = new List<Wave>();

            EpisodeLevelWaves = BonusLevels[(int)EpisodeController.CurrentEpisode].waves;

            Dictionary<int, Wave> range = new Dictionary<int, Wave>();

            for (int i = 0; i < EpisodeLevelWaves.Count; i++)
            {
                range.Add((int)EpisodeLevelWaves[i].wid, EpisodeLevelWaves[i]);
            }

            if (!LevelWaves.ContainsKey(levelId))
            {
                LevelWaves.Add(levelId, range);
            }
        }

        /// <summary>
        /// Turns the byte-keyed skill DTOs into Skill objects keyed by skill type cast from
        /// skillId; two DTOs with the same skillId would make Add throw.
        /// </summary>
        public void GetSkills()
        {


            Dictionary<byte, DTOs.SkillDTO> SkillsDictionary = new Dictionary<byte, global::Assets.Scripts.DTOs.SkillDTO>();

            SkillsDictionary = Config.DeserializeSkillDict();

            Skills = new Dictionary<PlayerSkillTypes, Skill>();

            foreach (var item in SkillsDictionary)
            {
                Skills.Add((PlayerSkillTypes)(int)item.Value.skillId,
                    new Skill(item.Value.skillId, item.Value.skillName,
                        item.Value.skillDesc, item.Value.episodeToUse, item.Value.stats));
            }
        }

        /// <summary>
        /// Same conversion for spells, keyed by spell type from spellId, with the same throw on
        /// duplicate ids.
        /// </summary>
        public void GetSpells()
        {
            Dictionary<byte, DTOs.SpellDTO> SpellsDictionary = new Dictionary<byte, global::Assets.Scripts.DTOs.SpellDTO>();

            SpellsDictionary = Config.DeserializeSpellDict();

            Spells = new Dictionary<PlayerSpellTypes, Spell>();
            foreach (var item in SpellsDictionary)
            {
                Spells.Add((PlayerSpellTypes)(int)item.Value.spellId,
                    new Spell(item.Value.spellId, item.Value.spellName, item.Value.spellDec, item.Value.consecutiveUse,
                        item.Value.minEpisodeRequirement,
                        item.Value.stats));
            }
        }

        /// <summary>
        /// Copies the deserialized rewards into a new list in their original order.
        /// </summary>
        public void GetDailyRewards()
        {
            List<DailyRewardDTO> DailyRewardsDTO = new List<DailyRewardDTO>();
            DailyRewardsDTO = Config.DeserializeDailyRewardList();

            DailyRewards = new List<DailyRewardDTO>();
            foreach (var item in DailyRewardsDTO)
            {
                DailyRewards.Add(item);
            }
        }

        /// <summary>
        /// Copies the deserialized store products into a new list in their original order.
        /// </summary>
        public void GetStoreProducts()
        {
            List<StoreProductDTO> StoreProductsDTO = new List<StoreProductDTO>();
            StoreProductsDTO = Config.DeserializeStoreProductList();

            StoreProducts = new List<StoreProductDTO>();

            foreach (var item in StoreProductsDTO)
            {
                StoreProducts.Add(item);
            }
        }

        /// <summary>
        /// Builds the home base from the config's name, description and parsed stats.
        /// </summary>
        public void GetHomeBaseData()
        {
            HomeBase = new HomeBase(
                 Config.homeBase.homeBaseName,
                    Config.homeBase.homeBaseDesc,
                    Config.homeBase.DeserializeHomeBaseStats()
                 );
        }

        /// <summary>
        /// Wraps each episode's shield DTO in an EpisodeShields object under the same key.
        /// </summary>
        public void GetEpisodeShields()
        {
            Dictionary<int, DTOs.ShieldData.EpisodeShieldsDTO> EpisodeShieldsDTO = new Dictionary<int, global::Assets.Scripts.DTOs.ShieldData.EpisodeShieldsDTO>();
            EpisodeShieldsDTO = Config.DeserializeEpisodeShieldsDict();

            EpisodeShields = new Dictionary<int, DTOs.ShieldData.EpisodeShields>();
            foreach (var item in EpisodeShieldsDTO)
            {
                EpisodeShields.Add(item.Key, new global::Assets.Scripts.DTOs.ShieldData.EpisodeShields(item.Value));
            }

        }

        /// <summary>
        /// Parses the raw config again with Newtonsoft, so the achievement objects can be
        /// dispatched on their type fields to different concrete classes.
        /// </summary>
        public void GetAchievements()
        {
            Achievements = new List<BaseAchievement>();

            // Takes the first array token, in the order AllChildren yields them, whose path
            // contains "achievements"; if none exists, First throws InvalidOperationException.
            var achievementObjects = JObject
                                    .Parse(_configJsonData)
                                    .AllChildren()
                                    .First(c => c.Type == JTokenType.Array && c.Path.Contains("achievements"))
                                    .Children<JObject>();

            foreach (JObject achievement in achievementObjects)
            {
                // Types are compared as strings, so numeric JSON values such as 1 match "1". Types
                // 1 to 8 map to kill, progress, spend-resource, survival, upgrade, unlock,
                // consecutive and social achievements, and any other value is skipped.
                string achievementType = achievement["achievementType"].Value<string>();

                if (achievementType == "1")
                {
                    // Kill achievements split again on killType: 1 enemy, 2 weapon, 3 civilian;
                    // any other kill type adds nothing.
                    string killType = achievement["killType"].Value<string>();

                    if (killType == "1")
                    {
                        DTOs.EnemyKillAchievementDTO enemyKillAchievement = achievement.ToObject<DTOs.EnemyKillAchievementDTO>();
                        Achievements.Add(new DTOs.EnemyKillAchievement(enemyKillAchievement));
                    }
                    else if (killType == "2")
                    {
                        DTOs.WeaponKillAchievementDTO weaponKillAchievement = achievement.ToObject<DTOs.WeaponKillAchievementDTO>();
                        Achievements.Add(new DTOs.WeaponKillAchievement(weaponKillAchievement));
                    }
                    else if (killType == "3")
                    {
                        DTOs.CivilianKillAchievementDTO civilianKillAchievement = achievement.ToObject<DTOs.CivilianKillAchievementDTO>();
                        Achievements.Add(new DTOs.CivilianKillAchievement(civilianKillAchievement));
                    }
                }
                else if (achievementType == "2")
                {
                    DTOs.ProgressAchievementDTO progressAchievement = achievement.ToObject<DTOs.ProgressAchievementDTO>();
                    Achievements.Add(new DTOs.ProgressAchievement(progressAchievement));
                }
                else if (achievementType == "3")
                {
                    DTOs.SpendResourceAchievementDTO spendResourceAchievement = achievement.ToObject<DTOs.SpendResourceAchievementDTO>();
                    Achievements.Add(new DTOs.SpendResourceAchievement(spendResourceAchievement));
                }
                else if (achievementType == "4")
                {
                    DTOs.SurvivalAchievementDTO survivalAchievement = achievement.ToObject<DTOs.SurvivalAchievementDTO>();
                    Achievements.Add(new DTOs.SurvivalAchievement(survivalAchievement));
                }
                else if (achievementType == "5")
                {
                    DTOs.UpgradeAchievementDTO upgradeAchievement = achievement.ToObject<DTOs.UpgradeAchievementDTO>();
                    Achievements.Add(new DTOs.UpgradeAchievement(upgradeAchievement));
                }
                else if (achievementType == "6")
                {
                    DTOs.UnlockAchievementDTO unlockAchievement = achievement.ToObject<DTOs.UnlockAchievementDTO>();
                    Achievements.Add(new DTOs.UnlockAchievement(unlockAchievement));
                }
                else if (achievementType == "7")
                {
                    DTOs.ConsecutiveAchievementDTO consecutiveAchievement = achievement.ToObject<DTOs.ConsecutiveAchievementDTO>();
                    Achievements.Add(new DTOs.ConsecutiveAchievement(consecutiveAchievement));
                }
                else if (achievementType == "8")
                {
                    DTOs.SocialAchievementDTO socialAchievement = achievement.ToObject<DTOs.SocialAchievementDTO>();
                    Achievements.Add(new DTOs.SocialAchievement(socialAchievement));
                }
            }
        }

        /// <summary>
        /// Per-episode continue costs taken straight from Config.
        /// </summary>
        public void GetPayAndContinueAmounts()
        {
            PayAndContinueAmounts = new Dictionary<EpisodeTypes, ContinueCostDTO[]>();

            PayAndContinueAmounts = Config.DeserializePayAndContinueDict();
        }

        /// <summary>
        /// Per-episode rewarded video amounts taken straight from Config.
        /// </summary>
        public void GetRewardedVideoAmounts()
        {
            RewardedVideoAmounts = new Dictionary<EpisodeTypes, int>();

            RewardedVideoAmounts = Config.DeserializeRewardedVideoAmountsDict();
        }

        /// <summary>
        /// Single-purchase appear places taken straight from Config.
        /// </summary>
        public void GetSinglePurchaseAppearPlaces()
        {
            SinglePurchaseAppearPlaces = new List<SinglePurchaseAppearPlaceDTO>();

            SinglePurchaseAppearPlaces = Config.DeserializeSinglePurchaseAppearPlaceList();

        }

        /// <summary>
        /// The tutorial starts at once if no loading screen is up; otherwise it waits for the
        /// loading screen to close.
        /// </summary>
        public void InitializeTutorial()
        {
            if (!LoadingController.Instance.IsActive)
            {
                TutorialManager.InitializeTutorialManager(this);
            }
            else
            {
                LoadingController.Instance.LoadingScreenClosed += Loading_ScreenClosed;
            }
        }

        /// <summary>
        /// Unsubscribes first so the tutorial is initialized once, whatever loading type closed.
        /// </summary>
        void Loading_ScreenClosed(LoadingController.LoadingType loadingType)
        {
            LoadingController.Instance.LoadingScreenClosed -= Loading_ScreenClosed;
            TutorialManager.InitializeTutorialManager(this);
        }

        /// <summary>
        /// Needs a stored account ID; without one it shows the failure popup, and
        /// ConvertAccountToFacebookCompleted is not raised.
        /// </summary>
        public void ConvertAccountToFacebook(string platformUserId)
        {
            if (PlayerPrefs.HasKey("ID"))
            {
                SocialRequestHelper.ConvertAccountToFacebook(platformUserId, OnConvertAccountToFacebookRequestFinished);
            }
            else
            {
                OnConvertAccountToFacebookRequestFailed();
            }
        }

        /// <summary>
        /// Status 200 marks success and grants the configured Facebook login chi reward. Any other
        /// non-zero status parses the server return code: 71 sets userAlreadyConverted and other
        /// codes show the failure popup. A null response or status 0 sets neither flag. The
        /// completion event is raised in every case.
        /// </summary>
        void OnConvertAccountToFacebookRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            bool success = false;
            bool userAlreadyConverted = false;

            if (response != null && response.StatusCode != 200 && response.StatusCode != 0)
            {
                DTOs.BaseDTO baseDto = JsonMapper.ToObject<DTOs.BaseDTO>(new JsonReader(response.DataAsText));

                if (baseDto.ServerReturnCode == 71)
                {
                    userAlreadyConverted = true;
                }
                else
                {
                    OnConvertAccountToFacebookRequestFailed();
                }

            }
            else if (response != null && response.StatusCode == 200)
            {
                success = true;
                ChiEnergyController.IncreaseChiEnergy(Config.fbLoginChiEnergyReward, true);
            }

            if (ConvertAccountToFacebookCompleted != null)
                ConvertAccountToFacebookCompleted.Invoke(success, userAlreadyConverted, SocialController.FacebookUserID);
        }

        public void OverrideAccountToFacebook(string platformUserId)
        {
            SocialRequestHelper.OverrideAccountToFacebook(platformUserId, OnOverrideAccountToFacebookRequestFinished);
        }

        /// <summary>
        /// On 200 the stored ID is replaced with the one returned, so later logins use that
        /// account; listeners get the success flag either way.
        /// </summary>
        void OnOverrideAccountToFacebookRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            bool success = response.StatusCode == 200;

            if (success)
            {
                JsonReader reader = new JsonReader(response.DataAsText);
                RegisterDTO register = JsonMapper.ToObject<RegisterDTO>(reader);

                PlayerPrefs.SetString("ID", register.id);
            }

            if (OverrideAccountToFacebookCompleted != null)
                OverrideAccountToFacebookCompleted(success);
        }

        public void OverrideFacebookToAccount(string platformUserId)
        {
            SocialRequestHelper.OverrideFacebookToAccount(platformUserId, OnOverrideFacebookToAccountRequestFinished);
        }

        /// <summary>
        /// Only reports whether the status was 200; no local data is changed.
        /// </summary>
        void OnOverrideFacebookToAccountRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (OverrideFacebookToAccountCompleted != null)
                OverrideFacebookToAccountCompleted(response.StatusCode == 200);
        }

        /// <summary>
        /// The action runs after the next physics step; like any coroutine, it is dropped if this
        /// object is disabled or destroyed first.
        /// </summary>
        public void DoAfterFixedUpdate(Action action)
        {
            StartCoroutine(DoAfterFixedUpdateCoroutine(action));
        }

        IEnumerator DoAfterFixedUpdateCoroutine(Action action)
        {
            yield return new WaitForFixedUpdate();
            action.Invoke();
        }

        /// <summary>
        /// Returns the Coroutine so callers can stop it; WaitForSeconds counts scaled time, so a
        /// time scale of 0 holds the action back.
        /// </summary>
        public Coroutine DoAfterGivenTime(float seconds, Action action)
        {
            return StartCoroutine(DoAfterGivenTimeCoroutine(seconds, action));
        }

        IEnumerator DoAfterGivenTimeCoroutine(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action.Invoke();
        }

        /// <summary>
        /// False once the prompt has been answered. If a show date is stored, afterDays whole
        /// calendar days must have passed: shown on the 10th with afterDays 3, the 12th gives 1 and
        /// fails, while the 13th gives 0 and passes. The player must also have reached the
        /// configured minimum level.
        /// </summary>
        public bool CheckNotificationPopupRequirements(int afterDays)
        {
            if (ObscuredPrefs.GetBool("NotificationAsked", false) == true)
            {
                return false;
            }

            bool dayCheck = true;
            if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("NotificationShowDate")))
            {
                string stringDate = ObscuredPrefs.GetString("NotificationShowDate");

                DateTime showDate = stringDate.ToDateTime();

                DateTime hideDate = showDate.AddDays(afterDays);
                dayCheck = (hideDate.Date - PousmashUtil.PouSmashDateTimeNow.Date).TotalDays <= 0;
            }

            return (UserData.UserProgress.MaxAchievedLevelId >= Config.allowNotificationMinLevel) && dayCheck;
        }

        /// <summary>
        /// You can check if enough levels are beaten in particular session count 
        /// </summary>
        /// <param name="sessionNumber"></param>
        /// <param name="winARowCount"></param>
        /// <returns></returns>
        public bool CheckRateUsPopupRequirements(int sessionNumber, int winARowCount, int afterDays)
        {
            // A stored click ends the popup for good.
            if (ObscuredPrefs.GetBool("RateUsClicked", false) == true)
            {
                return false;
            }

            bool showDateIsValid = false;
            if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("RateUsShowDate")))
            {
                string stringDate = ObscuredPrefs.GetString("RateUsShowDate");

                DateTime showDate = stringDate.ToDateTime();

                DateTime hideDate = showDate.AddDays(afterDays);
                // showDateIsValid is true while still inside the afterDays window after the last
                // show; it blocks the popup, and with no stored date it stays false.
                showDateIsValid = (hideDate.Date - PousmashUtil.PouSmashDateTimeNow.Date).TotalDays > 0;
            }

            // The result needs sessionNumber or winARowCount above zero, no active show window,
            // and SessionCount at least sessionNumber.
            return ((sessionNumber > 0 || winARowCount > 0) && showDateIsValid == false && SessionCount >= sessionNumber);
        }

        public bool CheckFacebookEncouragementPopupRequirements(string userPlatformUserId, int fbLoginMinLoginCount, int fbLoginPostponeDay)
        {
            // Accounts already linked to a platform id never see the encouragement.
            if (!string.IsNullOrEmpty(userPlatformUserId))
            {
                return false;
            }

            if (SessionCount < fbLoginMinLoginCount)
            {
                return false;
            }

            bool postponeDaysOver = true;
            if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("FBEncouragementShowDate")))
            {
                string stringDate = ObscuredPrefs.GetString("FBEncouragementShowDate");

                DateTime showDate = stringDate.ToDateTime();
                // Unlike the other checks, this counts elapsed fractional days and must strictly
                // exceed the postpone value: with 2 days, 2.5 days elapsed passes and exactly 2
                // fails.
                postponeDaysOver =
                    (PousmashUtil.PouSmashDateTimeNow.Subtract(showDate).TotalDays)
                    > fbLoginPostponeDay;
            }

            // Session equality means it can show only in the session whose count equals the
            // minimum; with a minimum of 3 that is session 3 and no later one.
            return SessionCount == fbLoginMinLoginCount && postponeDaysOver;
        }

        /// <summary>
        /// Each Fire helper checks for subscribers first, because invoking an event with none
        /// attached would throw NullReferenceException.
        /// </summary>
        private void FireRegistrationCompleted(bool isSuccessful, string userId)
        {

            if (RegistrationCompleted != null)
                RegistrationCompleted(isSuccessful, userId);
        }

        private void FireLoginCompleted(bool isSuccessful, string userId)
        {

            if (AuthenticationCompleted != null)
                AuthenticationCompleted(isSuccessful, userId);
        }

        private void FireClientVersionCheckCompleted(bool isSuccessful)
        {

            if (ClientVersionInfoCheckCompleted != null)
                ClientVersionInfoCheckCompleted(isSuccessful);
        }

        private void FireConfigDataReceiveCompleted(bool isSuccessful)
        {

            if (ConfigDataReceiveCompleted != null)
                ConfigDataReceiveCompleted(isSuccessful);
        }

        private void FireDataDeserializationCompleted()
        {

            if (DataDeserializationCompleted != null)
                DataDeserializationCompleted();
        }

        private void FireStartAssetBundlesDownload()
        {

            if (StartAssetBundlesDownload != null)
                StartAssetBundlesDownload();
        }

        private void FireUserDataReceiveCompleted()
        {
            if (UserDataReceiveCompleted != null)
                UserDataReceiveCompleted();
        }

        void OneSignal_permissionObserver(OSPermissionStateChanges stateChanges)
        {
            // Example of detecting anwsering the permission prompt
            if (stateChanges.from.status == OSNotificationPermission.NotDetermined)
            {
                // Only logs the first answer to the permission prompt; every change is logged
                // below regardless.
                if (stateChanges.to.status == OSNotificationPermission.Authorized)
                    Debug.Log("Thanks for accepting notifications!");
                else if (stateChanges.to.status == OSNotificationPermission.Denied)
                    Debug.Log("Notifications not accepted. You can turn them on later under your device settings.");
            }
            Debug.Log("stateChanges.to.status: " + stateChanges.to.status);
        }
    }
}
