/*
 * Drives the loading screen across two scenes. On a cold start in the lone "Loading" scene, it
 * opens the loading popup, loads "Game" additively, moves itself under the game's panel manager,
 * unloads "Loading" and then starts the game. From then on it listens to asset bundle and
 * mode-selection events. It shows an in-game loading popup only when a load lasts longer than half
 * a second, and it drives a progress slider from bundle sizes and web request progress. The static
 * Instance, _isLoadingScene and _checkInGameLoading coordinate these paths. After more than 15
 * idle minutes while logged in, it drops all listeners and static events and reloads "Loading".
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LocalizationManager = I2.Loc.LocalizationManager;

namespace Assets.Scripts.Common
{
    public class LoadingController : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Static callback that takes a LoadingProgressType stage; being static, it is not tied to
        /// any one controller instance.
        /// </summary>
        public static System.Action<LoadingProgressType> LoadingProgressed;

        public enum LoadingProgressType
        {
            Start,
            InternetCheck,
            GameUpdateInfoCheck,
            SceneLoad,
            ConfigDataReceive,
            DataDeserialization,
            UserLogin,
            End
        };

        public event System.Action GameSceneLoaded;

        public enum LoadingType
        {
            Initial,
            InGame,
        };

        public event System.Action<LoadingType> LoadingScreenOpened;

        public event System.Action<LoadingType> LoadingScreenClosed;

        /// <summary>
        /// Claimed in Awake by the controller of the lone Loading scene, or by the first one in
        /// Game; OpenLoadingScene nulls it so the next Loading scene's controller can claim it
        /// again.
        /// </summary>
        public static LoadingController Instance;

        /// <summary>
        /// Captured in LoadAsyncScene as the active scene just before "Game" is loaded additively.
        /// </summary>
        public static Scene LoadingScene;

        public PopupManager PopupManager;

        /// <summary>
        /// True from OpenLoadingPopup until LoadingScreen_Closed handles the close; the close paths
        /// test it to know whether a popup is up, and LoadingTextCoroutine loops only while it
        /// holds.
        /// </summary>
        [HideInInspector]
        public bool IsActive;

        [HideInInspector]
        public LoadingType CurrentLoadingType;

        [HideInInspector]
        public UnityWebRequest AssetBundleWebRequest;

        /// <summary>
        /// Static so the sibling index recorded by the Game scene's own controller in Awake is
        /// still available to the surviving Loading controller, which takes that slot in
        /// OnSceneLoadCompleted.
        /// </summary>
        private static int _popupObjectHierarchyIndex;

        private LoadingPopupView _loadingPopupView;

        /// <summary>
        /// Only one pending callback is held, so a second CloseLoadingPopup before the first
        /// completes replaces it.
        /// </summary>
        private System.Action _actionToInvokeAfterClose;

        private bool _isLoadingScene;

        private System.DateTime _lastInteractionTime = System.DateTime.UtcNow;

        /// <summary>
        /// Set when a possibly slow load begins and cleared when it ends;
        /// InGameLoadingCheckCoroutine opens the popup only if it is still set after 0.5 s.
        /// </summary>
        private bool _checkInGameLoading;

        private Coroutine _currentAssetBundleDownloadCoroutine;

        private Coroutine _loadingTextCoroutine;

        /// <summary>
        /// Bundle name to size; null until the first slider animation fetches it, and cleared at
        /// the end of each download batch so the next batch refetches.
        /// </summary>
        private Dictionary<string, long> _assetBundlesSizeDict = null;

        /// <summary>
        /// Sizes of bundles finished in the current batch, one entry per name, so repeated download
        /// events are not counted twice.
        /// </summary>
        private Dictionary<string, long> _downloadedAssetBundlesSizeDict = new Dictionary<string, long>();

        /// <summary>
        /// Fraction of the batch already downloaded; the slider floor to which the current bundle's
        /// share is added.
        /// </summary>
        private float _loadSliderMinBaseValue;

        /// <summary>
        /// Sum of sizes only of bundles not cached at their current version; the denominator for
        /// every slider fraction.
        /// </summary>
        private long _totalAssetBundleSize;

        #endregion

        private PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        private void Awake()
        {
            // One loaded scene named "Loading" means a cold start. Otherwise the copy in "Game"
            // records its sibling index, and it destroys itself if a controller already holds
            // Instance.
            if (SceneManager.sceneCount == 1 && gameObject.scene.name == "Loading")
            {
                _isLoadingScene = true;
                Instance = this;
            }
            else
            {
                if (gameObject.scene.name == "Game")
                {
                    _isLoadingScene = false;
                    _popupObjectHierarchyIndex = gameObject.transform.GetSiblingIndex();

                    if (Instance == null)
                    {
                        Instance = this;
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }

        private void Start()
        {
            // Only the surviving instance opens the initial popup; LoadGame runs as the popup's
            // continue callback.
            if (Instance == this)
            {
                OpenLoadingPopup(LoadingType.Initial, () => { LoadGame(); });
            }
        }

        /// <summary>
        /// Any touch or key resets the idle timer. The comparison is strict, so 15.1 idle minutes
        /// triggers the reload and exactly 15 does not.
        /// </summary>
        private void Update()
        {
            if (Input.touchCount > 0 || Input.anyKey)
            {
                _lastInteractionTime = System.DateTime.UtcNow;
            }
            else
            {
                bool fifteenMinutesPassed = System.DateTime.UtcNow.Subtract(_lastInteractionTime).TotalMinutes > 15;

                // The reload sets IsUserLoggedIn to false, so this cannot fire again until the
                // user logs back in.
                if (fifteenMinutesPassed && PouSmash.IsUserLoggedIn)
                {
                    OpenLoadingScene();
                }
            }
        }

        /// <summary>
        /// Order matters: the download coroutine is stopped and listeners are removed while
        /// _pouSmash is still reachable, static events are nulled so the next Game scene starts
        /// with no handlers, and Instance is cleared before the new Loading scene's Awake runs.
        /// </summary>
        public void OpenLoadingScene()
        {
            if (_currentAssetBundleDownloadCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_currentAssetBundleDownloadCoroutine);
                _currentAssetBundleDownloadCoroutine = null;
            }

            RemoveEventListeners();

            _pouSmash.PurchaseController.ResetPurchaseController();

            _pouSmash.AssetBundleController.UnloadAllAssetBundles();

            LevelController.LevelCompleted = null;

            GamePanelView.AllEnemiesAreKilled = null;

            CountDownController.CountDownFinishedEvent = null;

            Game.Skills.SkillItem.SkillUsedEvent = null;

            PouSmash.IsUserLoggedIn = false;

            LeanTween.cancelAll();

            CreaButton.ResetMultiplePress();

            Instance = null;

            SceneManager.UnloadSceneAsync("Game");
            // Loaded in single mode, which replaces the scenes that are loaded.
            SceneManager.LoadScene("Loading");
        }

        /// <summary>
        /// On a cold start, the Game scene must be loaded first and OnSceneLoadCompleted leads to
        /// StartGame. Otherwise the game scene already exists and the game is started directly.
        /// </summary>
        public void LoadGame()
        {
            if (_isLoadingScene)
            {
                MELRETRACoroutineController.StartChildCoroutine(LoadAsyncScene("Game", OnSceneLoadCompleted));
            }
            else
            {
                _pouSmash.StartGame();
            }
        }

        /// <summary>
        /// The view is read through Instance's PopupManager and cached for the slider and text
        /// coroutines. The store button is hidden only for in-game loads; LoadingScreen_Closed
        /// shows it again.
        /// </summary>
        public void OpenLoadingPopup(LoadingType loadingType, System.Action continueCallback = null)
        {
            IsActive = true;
            CurrentLoadingType = loadingType;

            PopupManager.OpenPopup(new LoadingPopupParams(loadingType, continueCallback));

            FireLoadingPopupOpened(loadingType);

            if (_loadingPopupView == null)
            {
                _loadingPopupView =
                    (LoadingPopupView) Instance.PopupManager.Definitions[ContentType.LoadingPopup];
            }

            if (loadingType == LoadingType.InGame)
            {
                _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The initial popup closes after 2 seconds and in-game ones immediately. If the popup is
        /// no longer active when the delay ends, the callback runs at once instead of waiting for a
        /// close event.
        /// </summary>
        public void CloseLoadingPopup(System.Action callBack = null)
        {
            float delayTime = 0;

            if (CurrentLoadingType == LoadingType.Initial)
            {
                delayTime = 2;
            }

            MELRETRACoroutineController.DoAfterGivenTime(delayTime, () =>
            {
                _actionToInvokeAfterClose = callBack;

                if (IsActive) // Loading popup opened
                {
                    // LoadingScreen_Closed removes itself through Nav.Popup, which
                    // OnSceneLoadCompleted points at this same PopupManager.
                    PopupManager.Closed += LoadingScreen_Closed;
                    PopupManager.Close(ContentType.LoadingPopup);
                }
                else
                {
                    if (_actionToInvokeAfterClose != null)
                    {
                        _actionToInvokeAfterClose();
                        _actionToInvokeAfterClose = null;
                    }
                }
            });
        }

        /// <summary>
        /// Ignores closes of other popups. The state change and callback are deferred past the next
        /// fixed update, and the callback is nulled after one run.
        /// </summary>
        private void LoadingScreen_Closed(ContentType contentType)
        {
            if (contentType != ContentType.LoadingPopup)
                return;

            Nav.Popup.Closed -= LoadingScreen_Closed;

            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                IsActive = false;

                FireLoadingPopupClosed(CurrentLoadingType);

                _pouSmash.CommonUiController.StoreButton.gameObject.SetActive(true);

                if (_actionToInvokeAfterClose != null)
                {
                    _actionToInvokeAfterClose();
                    _actionToInvokeAfterClose = null;
                }
            });
        }

        /// <summary>
        /// Unity's async load holds at 0.9 progress while activation is off. Past 0.89, activation
        /// is allowed, the loop waits for isDone and then for PouSmash.Instance to exist, and only
        /// then calls back.
        /// </summary>
        private IEnumerator LoadAsyncScene(string sceneName, System.Action<AsyncOperation> callBack = null)
        {
            LoadingScene = SceneManager.GetActiveScene();

            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            asyncLoad.allowSceneActivation = false;

            while (!asyncLoad.isDone)
            {
                if (asyncLoad.progress > 0.89f)
                {
                    asyncLoad.allowSceneActivation = true;
                    break;
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            while (!asyncLoad.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            while (_pouSmash == null)
            {
                yield return new WaitForEndOfFrame();
            }

            if (callBack != null)
            {
                callBack(asyncLoad);
            }
        }

        /// <summary>
        /// Completion is wired to OnSceneUnloadCompleted, which starts the game. The optional
        /// callback runs once the loop exits, and none is passed from OnSceneLoadCompleted.
        /// </summary>
        private IEnumerator UnloadAsyncScene(string sceneName, System.Action<AsyncOperation> callBack = null)
        {
            AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(sceneName);
            asyncUnload.completed += OnSceneUnloadCompleted;
            asyncUnload.allowSceneActivation = false;

            while (!asyncUnload.isDone)
            {
                if (asyncUnload.progress > 0.89f)
                {
                    asyncUnload.allowSceneActivation = true;
                    break;
                }
                else
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            if (callBack != null)
            {
                callBack(asyncUnload);
            }
        }

        /// <summary>
        /// Points the navigation and common UI at this controller's PopupManager so the loading
        /// popup stays usable. The object is reparented into the Game scene's panel manager, which
        /// moves it out of "Loading" before that scene is unloaded, and it takes the recorded
        /// sibling index.
        /// </summary>
        private void OnSceneLoadCompleted(AsyncOperation asyncLoad)
        {
            Nav.Popup = Instance.PopupManager;
            _pouSmash.CommonUiController.PopupManager = Instance.PopupManager;

            Instance.transform.SetParent(_pouSmash.CommonUiController.PanelManager.transform);
            Instance.transform.SetSiblingIndex(_popupObjectHierarchyIndex);

            Instance.SetEventListeners();

            FireGameSceneLoaded();

            MELRETRACoroutineController.StartChildCoroutine(UnloadAsyncScene("Loading"));
        }

        private void OnSceneUnloadCompleted(AsyncOperation asyncLoad)
        {
            _pouSmash.StartGame();
        }

        /// <summary>
        /// Delays the in-game popup. If a load finishes at 0.3 s, a handler clears the flag and no
        /// popup appears; if it finishes at 0.8 s, the popup opens at 0.5 s and the finishing
        /// handler closes it.
        /// </summary>
        private IEnumerator InGameLoadingCheckCoroutine()
        {
            _checkInGameLoading = true;

            yield return new WaitForSeconds(0.5f);

            if (_checkInGameLoading)
            {
                OpenLoadingPopup(LoadingType.InGame);
            }

            yield return null;
        }

        /// <summary>
        /// The handle is kept so OpenLoadingScene can stop it; each call overwrites the previous
        /// handle.
        /// </summary>
        public void ShowLoadingSliderAnimation(string assetBundleName)
        {
            _currentAssetBundleDownloadCoroutine =
                MELRETRACoroutineController.StartChildCoroutine(
                    ShowLoadingSliderAnimationCoroutine(assetBundleName));
        }

        /// <summary>
        /// Sizes are fetched once per batch and the uncached total is summed. It then waits for a
        /// web request to exist and report progress, and polls every 0.2 s until progress reaches
        /// 1.
        /// </summary>
        private IEnumerator ShowLoadingSliderAnimationCoroutine(string assetBundleName)
        {
            if (_assetBundlesSizeDict == null || _assetBundlesSizeDict.Count == 0)
            {
                yield return StartCoroutine(_pouSmash.AssetBundleController.GetTotalAssetBundleSizeCoroutine(sizeDict =>
                {
                    _assetBundlesSizeDict = sizeDict;

                    _totalAssetBundleSize = 0;

                    foreach (var kv in _assetBundlesSizeDict)
                    {
                        int assetVersion = AssetBundleVersioning._instance.GetAssetBundleVersion(kv.Key);
                        string assetBundlePath = AssetBundleController.UriCreator(kv.Key, assetVersion, false);

                        if (!Caching.IsVersionCached(assetBundlePath, assetVersion))
                        {
                            _totalAssetBundleSize += kv.Value;
                        }
                    }
                }));
            }

            yield return new WaitUntil(() => _pouSmash.AssetBundleController.CurrentAssetBundleWebRequest != null);

            yield return new WaitUntil(() => _pouSmash.AssetBundleController.CurrentAssetBundleWebRequest.progress > 0);

            if (_loadingPopupView == null)
            {
                _loadingPopupView =
                    (LoadingPopupView)Instance.PopupManager.Definitions[ContentType.LoadingPopup];
            }

            while (_pouSmash.AssetBundleController.CurrentAssetBundleWebRequest.progress < 1)
            {
                if (!_loadingPopupView.LoadingSlider.IsActive())
                {
                    _loadingPopupView.LoadingSlider.gameObject.SetActive(true);
                }

                if (!_loadingPopupView.LoadingText.IsActive())
                {
                    _loadingPopupView.LoadingText.gameObject.SetActive(true);
                }

                // With 100 MB uncached, 20 MB already done and a 40 MB bundle at 50 percent, the
                // slider shows 0.2 + 0.5 × 0.4 = 0.4. It only ever moves forward.
                if (_assetBundlesSizeDict.ContainsKey(assetBundleName))
                {
                    float offset = _pouSmash.AssetBundleController.CurrentAssetBundleWebRequest.progress *
                                   (_assetBundlesSizeDict[assetBundleName] / (float)_totalAssetBundleSize);

                    if (_loadingPopupView.LoadingSlider.value < _loadSliderMinBaseValue + offset)
                    {
                        _loadingPopupView.LoadingSlider.value = _loadSliderMinBaseValue + offset;
                    }
                }

                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Shows a random tip every 5 seconds for as long as the popup is active.
        /// </summary>
        private IEnumerator LoadingTextCoroutine()
        {
            if (_loadingPopupView == null)
            {
                _loadingPopupView =
                    (LoadingPopupView)Instance.PopupManager.Definitions[ContentType.LoadingPopup];
            }

            var loadingTexts = GetLoadingTextsLocalizationKeys();

            while (IsActive)
            {
                // The integer Range excludes its upper bound, giving indices 0 to 14, which match
                // the 15 keys.
                int randomValue = Random.Range(0, 15);
                _loadingPopupView.LoadingText.text = LocalizationManager.GetTranslation(loadingTexts[randomValue]);

                yield return new WaitForSeconds(5);
            }
        }

        /// <summary>
        /// Builds the keys "Game_Loading_Text_1" through "Game_Loading_Text_15".
        /// </summary>
        private List<string> GetLoadingTextsLocalizationKeys()
        {
            List<string> loadingTextList = new List<string>();
            for (int i = 0; i < 15; i++)
            {
                loadingTextList.Add("Game_Loading_Text_" + (i + 1));
            }

            return loadingTextList;
        }

        #region Services

        /// <summary>
        /// Mixes static events on AssetBundleController with instance events; RemoveEventListeners
        /// must mirror every subscription made here.
        /// </summary>
        private void SetEventListeners()
        {
            AssetBundleController.AssetBundleDownloadStarted +=
                AssetBundleController_OnAssetBundleDownloadStarted;

            AssetBundleController.AssetBundleDownloadProgressStarted +=
                AssetBundleController_AssetBundleDownloadProgressStarted;
            AssetBundleController.AssetBundleDownloadProgressEnded +=
                AssetBundleController_AssetBundleDownloadProgressEnded;

            AssetBundleController.ChakraAssetsAreStartedLoadingAsync +=
                AssetBundleController_ChakraAssetsAreStartedLoadingAsync;
            AssetBundleController.ChakraAssetsAreFinishedLoadingAsync +=
                AssetBundleController_ChakraAssetsAreFinishedLoadingAsync;

            _pouSmash.AssetBundleController.AssetBundleDownloaded +=
                AssetBundleController_AssetBundleDownloaded;

            GameTypeSelectionPopupView.StoryModeLoadStarted += GameTypeSelectionPopup_StoryModeLoadStarted;
            GameTypeSelectionPopupView.SurvivalModeLoadStarted += GameTypeSelectionPopup_SurvivalModeLoadStarted;

            Nav.Popup.Closed += GameTypeSelectionPopup_Closed;
            Nav.Panel.Opened += GamePanel_Opened;
        }

        private void RemoveEventListeners()
        {
            AssetBundleController.AssetBundleDownloadStarted -=
                AssetBundleController_OnAssetBundleDownloadStarted;

            AssetBundleController.AssetBundleDownloadProgressStarted -=
                AssetBundleController_AssetBundleDownloadProgressStarted;
            AssetBundleController.AssetBundleDownloadProgressEnded -=
                AssetBundleController_AssetBundleDownloadProgressEnded;

            AssetBundleController.ChakraAssetsAreStartedLoadingAsync -=
                AssetBundleController_ChakraAssetsAreStartedLoadingAsync;
            AssetBundleController.ChakraAssetsAreFinishedLoadingAsync -=
                AssetBundleController_ChakraAssetsAreFinishedLoadingAsync;

            _pouSmash.AssetBundleController.AssetBundleDownloaded -=
                AssetBundleController_AssetBundleDownloaded;

            GameTypeSelectionPopupView.StoryModeLoadStarted -= GameTypeSelectionPopup_StoryModeLoadStarted;
            GameTypeSelectionPopupView.SurvivalModeLoadStarted -= GameTypeSelectionPopup_SurvivalModeLoadStarted;

            Nav.Popup.Closed -= GameTypeSelectionPopup_Closed;
            Nav.Panel.Opened -= GamePanel_Opened;
        }

        /// <summary>
        /// If any version of the bundle is already cached, no slider is shown; only a first
        /// download animates progress.
        /// </summary>
        private void AssetBundleController_OnAssetBundleDownloadStarted(string assetBundleName)
        {
            List<Hash128> cachedVersions = new List<Hash128>();

            Caching.GetCachedVersions(assetBundleName, cachedVersions);

            if (cachedVersions.Count > 0)
            {
                return;
            }

            ShowLoadingSliderAnimation(assetBundleName);
        }

        /// <summary>
        /// Recomputes the floor as all finished bytes over the total. For example, bundles of 30
        /// and 20 out of 100 give 0.5.
        /// </summary>
        private void AssetBundleController_AssetBundleDownloaded(string assetBundleName)
        {
            if (_assetBundlesSizeDict != null && _assetBundlesSizeDict.ContainsKey(assetBundleName))
            {
                var assetBundleSize = _assetBundlesSizeDict[assetBundleName];

                if (!_downloadedAssetBundlesSizeDict.ContainsKey(assetBundleName))
                {
                    _downloadedAssetBundlesSizeDict.Add(assetBundleName, assetBundleSize);
                }

                long downloadedSize = 0;
                foreach (var kv in _downloadedAssetBundlesSizeDict)
                {
                    downloadedSize += kv.Value;
                }

                _loadSliderMinBaseValue = downloadedSize / (float)_totalAssetBundleSize;
            }
        }

        /// <summary>
        /// Marks a load in progress without the 0.5 s delay, and starts the rotating text only if
        /// it is not already running.
        /// </summary>
        private void AssetBundleController_AssetBundleDownloadProgressStarted()
        {
            _checkInGameLoading = true;

            if (_loadingTextCoroutine == null)
            {
                _loadingTextCoroutine =
                    MELRETRACoroutineController.StartChildCoroutine(LoadingTextCoroutine());
            }
        }

        /// <summary>
        /// Ends a batch. It stops the text, clears both size maps so the next batch measures
        /// afresh, cancels any pending popup check, and closes the popup. For non-initial loads, it
        /// also calls Nav.Popup.Close() without a content type.
        /// </summary>
        private void AssetBundleController_AssetBundleDownloadProgressEnded()
        {
            if (_loadingTextCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_loadingTextCoroutine);
                _loadingTextCoroutine = null;
            }

            if (_assetBundlesSizeDict != null)
            {
                _assetBundlesSizeDict.Clear();
            }

            if (_downloadedAssetBundlesSizeDict != null)
            {
                _downloadedAssetBundlesSizeDict.Clear();
            }

            _checkInGameLoading = false;

            if (IsActive)
            {
                CloseLoadingPopup(() =>
                {
                    if (CurrentLoadingType != LoadingType.Initial)
                    {
                        Nav.Popup.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Forces the next slider animation to refetch bundle sizes.
        /// </summary>
        public void ClearSizeDict()
        {
            if (_assetBundlesSizeDict != null)
            {
                _assetBundlesSizeDict.Clear();
            }
        }

        /// <summary>
        /// Like story and survival mode loads, this starts the 0.5 s check before any popup shows.
        /// </summary>
        private void AssetBundleController_ChakraAssetsAreStartedLoadingAsync(EpisodeTypes episodeType)
        {
            MELRETRACoroutineController.StartChildCoroutine(InGameLoadingCheckCoroutine());
        }

        /// <summary>
        /// Same ending as a finished download batch, but it leaves the text coroutine and size maps
        /// untouched.
        /// </summary>
        private void AssetBundleController_ChakraAssetsAreFinishedLoadingAsync(EpisodeTypes episodeType)
        {
            _checkInGameLoading = false;

            if (IsActive)
            {
                CloseLoadingPopup(() =>
                {
                    if (CurrentLoadingType != LoadingType.Initial)
                    {
                        Nav.Popup.Close();
                    }
                });
            }
        }

        private void GameTypeSelectionPopup_StoryModeLoadStarted()
        {
            MELRETRACoroutineController.StartChildCoroutine(InGameLoadingCheckCoroutine());
        }

        private void GameTypeSelectionPopup_SurvivalModeLoadStarted()
        {
            MELRETRACoroutineController.StartChildCoroutine(InGameLoadingCheckCoroutine());
        }

        /// <summary>
        /// Closing the mode selection popup cancels any pending check and closes an open loading
        /// popup without a callback.
        /// </summary>
        private void GameTypeSelectionPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.GameTypeSelectionPopup)
            {
                return;
            }

            _checkInGameLoading = false;

            if (IsActive)
            {
                CloseLoadingPopup();
            }
        }

        /// <summary>
        /// Opening the game panel ends in-game loading in the same way as closing the mode
        /// selection popup.
        /// </summary>
        private void GamePanel_Opened(ContentType contentType)
        {
            if (contentType != ContentType.GamePanel)
            {
                return;
            }

            _checkInGameLoading = false;

            if (IsActive)
            {
                CloseLoadingPopup();
            }
        }

        /// <summary>
        /// The event is null when nothing is subscribed, so it is checked before each call.
        /// </summary>
        private void FireLoadingPopupOpened(LoadingType loadingType)
        {
            if (LoadingScreenOpened != null)
            {
                LoadingScreenOpened(loadingType);
            }
        }

        private void FireLoadingPopupClosed(LoadingType loadingType)
        {
            if (LoadingScreenClosed != null)
            {
                LoadingScreenClosed(loadingType);
            }
        }

        private void FireGameSceneLoaded()
        {
            if (GameSceneLoaded != null)
            {
                GameSceneLoaded();
            }
        }

        #endregion
    }
}
