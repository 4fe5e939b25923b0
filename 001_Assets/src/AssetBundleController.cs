/*
 * Downloads versioned Unity asset bundles over HTTP, keeps them in a cache keyed by bundle name,
 * and copies their contents (background sprites, enemy and boss prefabs, an audio prefab) into the
 * game's existing asset holders. Callers build a bundle name from an episode number and a bundle
 * type, then either start a download coroutine at once or add it to a queue.
 * DownloadEpisodeAssetsAllAtOnce empties that queue one bundle at a time: each
 * AssetBundleDownloaded event dequeues the next bundle until none remain, then
 * AssetBundleDownloadProgressEnded is raised. Loading has to follow downloading, because every
 * loader checks DownloadedAssetBundles first and records finished bundles in LoadedAssetBundles,
 * so later calls for the same bundle only fire AssetBundleLoaded again. Unloading removes a bundle
 * from both collections, so it must be downloaded again before it can be used.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using Assets.Scripts.Common;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers;
using Enums = PouSmashLibrary.Data.Helpers.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundleController : MonoBehaviour
{
    /// <summary>
    /// When set, enemy and boss bundle names get the "_short" suffix everywhere they are built, and
    /// the async enemy loader asks for assets whose names end in "_ShortAnim".
    /// </summary>
    public bool UseDownsizedBundles;
    /// <summary>
    /// Read through isSimulateAssetBundle. When it is false, the synchronous
    /// LoadEpisodeAssetsAllAtOnce returns true without loading anything.
    /// </summary>
    public bool SimulateAssetbundle;
    public AssetManager AssetManager;
    /// <summary>
    /// Static cache of fetched bundles keyed by bundle name, shared with the static GetAssetBundle.
    /// Awake replaces it with a new dictionary, and an entry is removed only by UnloadAssetBundle
    /// or UnloadAllAssetBundles.
    /// </summary>
    private static Dictionary<string, AssetBundle> DownloadedAssetBundles;
    /// <summary>
    /// Names of bundles whose contents have already been copied into game objects. The loaders
    /// check it so they don't copy the same bundle twice.
    /// </summary>
    private List<string> LoadedAssetBundles;
    private Dictionary<string, UnityWebRequest> WebRequests;
    public static AssetBundleController Instance;
    public Dictionary<string, UnityEngine.Object> LoadedAssetDictionary;
    public Queue<AssetBundleVersioning.CreaAssetBundleEditorInformation> AssetBundlesToDownload;
    /// <summary>
    /// Holds only the operation of the most recent download; each new download overwrites it.
    /// </summary>
    public UnityWebRequestAsyncOperation CurrentAssetBundleWebRequest;
    public static event Action AssetBundleDownloadProgressStarted;
    public static event Action AssetBundleDownloadProgressEnded;
    public static event Action<Enums.EpisodeTypes> ChakraAssetsAreFinishedLoadingAsync;
    public static event Action<Enums.EpisodeTypes> ChakraAssetsAreStartedLoadingAsync;
    public static event Action<string> AssetBundleDownloadStarted;
    public event Action<string> AssetBundleDownloaded;
    public event Action<string> AssetBundleLoaded;
    /// <summary>
    /// Every bundle name requested through the typed DownloadAssetBundle overload, duplicates
    /// included and already-downloaded bundles too. GetTotalAssetBundleSizeCoroutine reads it, and
    /// it is cleared only by UnloadAllAssetBundles.
    /// </summary>
    private List<string> neccesaryAssetBundleNames = new List<string>();
    private void Awake()
    {
        // Instance and the static cache are both set here, so any static call such as
        // GetAssetBundle made before Awake finds no dictionary.
        Instance = this;
        DownloadedAssetBundles = new Dictionary<string, AssetBundle>();
        LoadedAssetBundles = new List<string>();
        WebRequests = new Dictionary<string, UnityWebRequest>();
        AssetBundlesToDownload = new Queue<AssetBundleVersioning.CreaAssetBundleEditorInformation>();
    }
    public void DownloadAssetBundle(string assetBundleName, int version, bool useLocal = false)
    {
        // Fire-and-forget: the download runs as a child coroutine, and its result comes back only
        // through the download events and the cache.
        MELRETRACoroutineController.StartChildCoroutine(DownloadAssetBundleCoroutine(assetBundleName, version, useLocal));
    }
    public void AddAssetBundleToDownloadQueue(string assetBundleName, int version)
    {
        // Only enqueues the bundle. Nothing downloads until DownloadAssetBundlesFromQueue dequeues
        // it.
        AssetBundlesToDownload.Enqueue(new AssetBundleVersioning.CreaAssetBundleEditorInformation(assetBundleName, version, true));
    }
    public IEnumerator DownloadAssetBundleCoroutine(string assetBundleName, int version, bool useLocal = false)
    {
        // An already cached bundle still fires AssetBundleDownloaded, so a queue chain waiting on
        // that event keeps moving.
        if (DownloadedAssetBundles.ContainsKey(assetBundleName))
        {
            UnityEngine.Debug.LogWarning("Asset bundle is already downloaded");
            FireAssetBundleDownloaded(assetBundleName);
            yield break;
        }
        string uri = UriCreator(assetBundleName, version, useLocal);
        // The cache version passed to the request is fixed at 1 whatever the version argument is,
        // so the version changes only the URI path. A CRC of 0 means no CRC check.
        using (var request = UnityWebRequestAssetBundle.GetAssetBundle(uri, 1, 0))
        {
            var asyncOperation = request.SendWebRequest();
            CurrentAssetBundleWebRequest = asyncOperation;
            FireAssetBundleDownloadStarted(assetBundleName);
            // Polls once per frame rather than yielding the operation itself. The request stays
            // open inside the using block until the download finishes.
            while (!asyncOperation.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            if (request.error != null)
            {
                // A network error shows the no-connection popup after a two-second wait and
                // returns without firing AssetBundleDownloaded, so a queued download chain stops
                // here.
                if (request.isNetworkError == true)
                {
                    yield return new WaitForSeconds(2f);
                    Nav.Popup.Open(PouSmashLibrary.Data.Helpers.Enums.ContentType.NoInternetConnection);
                    yield break;
                }
                UnityEngine.Debug.LogError(request.error);
                UnityEngine.Debug.LogError("Error downloading AssetBundle: " + assetBundleName + "  version:  " + version);
                UnityEngine.Debug.LogError("The Uri for the failed asset bundle:  " + uri);
                yield break;
            }
            else
            {
                UnityEngine.Debug.Log("Asset bundle download successful:  " + assetBundleName + "  version:  " + version);
                UnityEngine.Debug.Log("Uri for the successfully downloaded asset bundle:  " + uri);
                // The downloaded bundle is added to the cache before the event fires, so handlers
                // can already fetch it with GetAssetBundle.
                AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);
                DownloadedAssetBundles.Add(assetBundleName, bundle);
                FireAssetBundleDownloaded(assetBundleName);
            }
        }
    }
    public IEnumerator GetAssetBundleSizeOnly(string assetBundleName, int version, Action<long> callback = null)
    {
        string uri = UriCreator(assetBundleName, version);
        // A HEAD request returns only headers, so the size comes from Content-Length without
        // fetching the bundle body.
        using (var request = UnityWebRequest.Head(uri))
        {
            yield return request.Send();
            // On an error the callback is never invoked, so callers can tell a failed size request
            // because no value arrives.
            if (request.error != null)
            {
                yield break;
            }
            string l = request.GetResponseHeader("Content-Length");
            long size = long.Parse(l);
            if (callback != null)
            {
                callback(size);
            }
        }
    }
    public IEnumerator GetTotalAssetBundleSize(List<AssetBundleVersioning.CreaAssetBundleEditorInformation> assetBundleNames)
    {
        string uri = ClientEnvironmentController.Instance.AssetBundleBaseUrl + "/Windows/episode1enemytextures/0/episode1enemytextures";
        UnityWebRequest req = UnityWebRequest.Head(uri);
        yield return req.Send();
        FireAssetBundleDownloadProgressEnded();
    }
    /// <summary>
    /// For now downloads one assetbundle at a time, triggers AssetBundleDownloaded when download request completes, 
    /// and calls this method again to download a new bundle, until it's empty
    /// </summary>
    public void DownloadAssetBundlesFromQueue()
    {
        UnityEngine.Debug.Log("AssetBundlesToDownload count:  " + AssetBundlesToDownload.Count);
        // Called on an empty queue, the method still unsubscribes the chain handler and raises
        // ProgressEnded, so a ProgressStarted from DownloadEpisodeAssetsAllAtOnce always gets a
        // matching end.
        if (AssetBundlesToDownload.Count == 0)
        {
            UnityEngine.Debug.LogError("No assetbundle found in queue to download!");
            AssetBundleDownloaded -= AssetBundleController_AssetBundleDownloaded;
            FireAssetBundleDownloadProgressEnded();
            return;
        }
        // Exactly one bundle is dequeued per call; the next call comes from
        // AssetBundleController_AssetBundleDownloaded after this download fires its event.
        var info = AssetBundlesToDownload.Dequeue();
        DownloadAssetBundle(info.name, info.version);
    }
    public void PostAssetBundleSizes()
    {
        foreach (var episode in AssetBundleVersioning._instance.EpisodeAssetBundles)
        {
            foreach (var assetBundleInfo in episode.AssetBundles)
            {
                // One HEAD request starts per bundle flagged IncludeInCurrentBundle, all at once
                // and with no callback.
                if (assetBundleInfo.IncludeInCurrentBundle)
                {
                    MELRETRACoroutineController.StartChildCoroutine(GetAssetBundleSizeOnly(assetBundleInfo.name, assetBundleInfo.version));
                }
            }
        }
    }
    /// <summary>
    /// Handler for the queue chain, subscribed in DownloadEpisodeAssetsAllAtOnce. It runs for every
    /// AssetBundleDownloaded event, including the ones fired for bundles that were already cached.
    /// Each time, it either ends the chain or dequeues the next bundle.
    /// </summary>
    private void AssetBundleController_AssetBundleDownloaded(string assetBundleName)
    {
        if (AssetBundlesToDownload.Count == 0)
        {
            AssetBundleDownloaded -= AssetBundleController_AssetBundleDownloaded;
            UnityEngine.Debug.Log("No more assetbundles to download...");
            FireAssetBundleDownloadProgressEnded();
            return;
        }
        DownloadAssetBundlesFromQueue();
    }
    public static string GetPlatformName()
    {
        // The returned folder name is part of every bundle URI. Windows editor and WSA players
        // share the Windows bundles, and Samsung TV shares the Android ones.
        switch (UnityEngine.Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.SamsungTVPlayer:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.WindowsPlayer:
                return "Windows";
            default:
                // A null result is concatenated as an empty string, so UriCreator produces an
                // empty platform segment on unlisted platforms.
                return null;
        }
    }
    public static string UriCreator(string assetBundleName, int version, bool useLocal = false)
    {
        // The path is base URL, a fixed folder, platform, name, version, and the name again. For
        // example, "essentials" at version 3 on Android ends in
        // "/Android/essentials/3/essentials".
        return ClientEnvironmentController.Instance.AssetBundleBaseUrl + "/Crunch2018/" + GetPlatformName() + "/" +
            assetBundleName + "/" + version.ToString() + "/" + assetBundleName;
    }
    /// <summary>
    /// Returns null and logs an error when the bundle isn't cached. Callers that call methods on
    /// the result directly, such as LoadEssentialsAsync and LoadAudioAssetsAsync, need the bundle
    /// downloaded first.
    /// </summary>
    public static AssetBundle GetAssetBundle(string assetBundleName)
    {
        if (DownloadedAssetBundles.ContainsKey(assetBundleName))
        {
            return DownloadedAssetBundles[assetBundleName];
        }
        else
        {
            UnityEngine.Debug.LogError("Asset Bundle failed to load, it's not in the downloaded asset bundles list!!!");
            return null;
        }
    }
    public bool isSimulateAssetBundle()
    {
        return SimulateAssetbundle;
    }
    public bool CheckIfAssetBundleDownloaded(string name)
    {
        return DownloadedAssetBundles.ContainsKey(name);
    }
    public bool CheckIfAssetBundleLoaded(string name)
    {
        var f = LoadedAssetBundles.Contains(name);
        UnityEngine.Debug.LogError(" checkLoadedAssetBundles !!!" + f + " BUNDLE NAME :: " + name);
        return LoadedAssetBundles.Contains(name);
    }
    /// <summary>
    /// Stops at the first missing name. An empty list returns true.
    /// </summary>
    public bool CheckIfMultipleAssetBundlesAreDownloaded(List<string> assetBundleNames)
    {
        foreach (var item in assetBundleNames)
        {
            if (CheckIfAssetBundleDownloaded(item) == false)
            {
                return false;
            }
        }
        return true;
    }
    public bool CheckIfChakraAssetsAreDownloaded(Enums.EpisodeTypes episodeType)
    {
        // Needs three bundles for the episode: enemy and boss bundles, which take the "_short"
        // variants when UseDownsizedBundles is set, and the level background bundle, which never
        // does. With episode1 cast to 1 and downsizing off, the keys checked are
        // episode1enemytextures, episode1levelbackgroundtextures and episode1bosstextures.
        var a = (UseDownsizedBundles ? DownloadedAssetBundles.ContainsKey("episode" + (int)episodeType + "enemytextures_short") :
            DownloadedAssetBundles.ContainsKey("episode" + (int)episodeType + "enemytextures")) &&
            DownloadedAssetBundles.ContainsKey("episode" + (int)episodeType + "levelbackgroundtextures") && 
            (UseDownsizedBundles ? DownloadedAssetBundles.ContainsKey("episode" + (int)episodeType + "bosstextures_short") : DownloadedAssetBundles.ContainsKey("episode" + (int)episodeType + "bosstextures"));
        if (a)
        {
            UnityEngine.Debug.LogWarning("All necessary assetbundles for " + episodeType + " are downloaded!");
            // Both branches return the same value and differ only in what they log.
            return a;
        }
        UnityEngine.Debug.LogError("All necessary assets for " + episodeType + " are NOT downloaded!!");
        return a;
    }
    /// <summary>
    /// For start simplicity sake, we're gonna load episode1 all at once
    /// </summary>
    /// <returns></returns>
    public bool LoadEpisodeAssetsAllAtOnce(Enums.EpisodeTypes episodeType)
    {
        if (!isSimulateAssetBundle())
        {
            return true;
        }
        //For simulation only
        if (episodeType == Enums.EpisodeTypes.none)    //simulation workaround
        {
            episodeType = Enums.EpisodeTypes.episode1;
        }
        // The && chain skips every later load once one fails. Regular enemies load before the boss
        // bundle.
        var a = LoadBackgroundTextures(episodeType);
        a = a && LoadAudioAssets(episodeType);
        a = a && LoadEnemyPrefabs(episodeType);
        a = a && LoadEnemyPrefabs(episodeType, true);
        return a;
    }
    public IEnumerator LoadEssentialsAsync()
    {
        // LoadAllAssetsAsync's asset property is the first loaded asset, which is cast to
        // GameObject and instantiated at the origin. Its AudioController becomes the game's audio
        // controller.
        var request = GetAssetBundle("essentials").LoadAllAssetsAsync();
        yield return request;
        GameObject go = Instantiate((GameObject)request.asset, Vector3.zero, Quaternion.identity);
        go.transform.localScale = Vector3.one;

        AudioController aud = go.GetComponent<AudioController>();
        PouSmash.Instance.AudioController = aud;
        // "essentials" is never added to LoadedAssetBundles, so UnloadAssetBundle with the
        // Essentials type finds it not loaded and returns false. Only UnloadAllAssetBundles
        // releases it.
        FireAssetBundleLoaded("essentials");
    }
    public IEnumerator LoadEpisodeAssetsAllAtOnceAsync(Enums.EpisodeTypes episodeType, Action actionToInvoke = null)
    {
        FireChakraAssetsAreStartedLoadingAsync(episodeType);
        // The three loads run one after another, each awaited through StartCoroutine. The finished
        // event and actionToInvoke come only after the boss bundle step, even if a step returned
        // early because its bundle wasn't downloaded. Bonus backgrounds and audio are not loaded
        // here.
        yield return StartCoroutine(LoadBackgroundTexturesAsync(episodeType));
        yield return StartCoroutine(LoadEnemyPrefabsAsync(episodeType));
        yield return StartCoroutine(LoadEnemyPrefabsAsync(episodeType, true));
        FireChakraAssetsAreFinishedLoadingAsync(episodeType);
        if (actionToInvoke != null)
        {
            actionToInvoke();
        }
    }
    public void UnloadEpisodeAssetsAllAtOnce(Enums.EpisodeTypes episodeType)
    {
        // Unload(true) also destroys assets already loaded from each bundle. Only bundles listed
        // in LoadedAssetBundles are released; downloaded bundles that were never loaded stay
        // cached.
        UnloadAssetBundle(episodeType, Enums.AssetBundleTypes.Backgrounds, true);
        UnloadAssetBundle(episodeType, Enums.AssetBundleTypes.EnemyTextures, true);
        UnloadAssetBundle(episodeType, Enums.AssetBundleTypes.BossTextures, true);
        UnloadAssetBundle(episodeType, Enums.AssetBundleTypes.Videos, true);
        UnloadAssetBundle(episodeType, Enums.AssetBundleTypes.BonusLevelBackgrounds, true);
    }
    public void UnloadAllEpisodesButThis(Enums.EpisodeTypes episodeType)
    {
        // i runs over 0 to 2, so episodes 1 to 3 are visited. For episode2, episodes 1 and 3 are
        // unloaded; for none (0), no index matches and all three are unloaded.
        for (int i = 0; i < 3; i++)
        {
            if ((int)episodeType == i + 1) // +1 because of the case Episodetypes.none
            {
                continue;
            }
            UnloadEpisodeAssetsAllAtOnce((Enums.EpisodeTypes)(i + 1));
        }
    }
    public void UnloadAllAssetBundles()
    {
        // Releases every cached bundle, loaded or not, with Unload(true), then clears the tracking
        // lists so every bundle must be downloaded again.
        for (int i = 0; i < DownloadedAssetBundles.Count; i++)
        {
            var ab = DownloadedAssetBundles.ElementAt(i);
            UnityEngine.Debug.LogWarning("Unloading Asset Bundle: " + ab.Key);
            ab.Value.Unload(true);
        }
        if (LoadedAssetBundles != null)
        {
            LoadedAssetBundles.Clear();
        }
        if (DownloadedAssetBundles != null)
        {
            DownloadedAssetBundles.Clear();
        }
        if (neccesaryAssetBundleNames != null)
        {
            neccesaryAssetBundleNames.Clear();
        }

        // The size dictionary kept by the loading controller is cleared together with the bundles,
        // so the sizes are gathered again for the next download set.
        LoadingController.Instance.ClearSizeDict();
    }

    public bool LoadBackgroundTextures(Enums.EpisodeTypes episodeType, bool isBonusLevel = false)
    {
        if (isBonusLevel)
        {
            string bundleName = "episode" + (int)episodeType + "bonuslevelbackgroundtextures";
            // The already-loaded check runs before the download check, so a repeat call succeeds
            // and re-fires AssetBundleLoaded even if the bundle was later dropped from the cache.
            if (LoadedAssetBundles.Contains(bundleName))
            {
                UnityEngine.Debug.LogWarning(bundleName + " already loaded !!");
                FireAssetBundleLoaded(bundleName);
                return true;
            }
            UnityEngine.Debug.Log("Loaded Asset Bundle: " + bundleName);
            if (!CheckIfAssetBundleDownloaded(bundleName))
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load bonus level background textures for episode : " + episodeType);
                return false;
            }
            var sprites = new List<Sprite>(DownloadedAssetBundles[bundleName].LoadAllAssets<Sprite>());
            for (int i = 0; i < sprites.Count; i++)
            {
                // Bonus sprites fill the array from index 0, in the order the bundle returns them.
                PouSmash.Instance.GamePanelView.LevelBgManager.BonusLevelBackgroundTextures[i] = sprites[i];
            }
            LoadedAssetBundles.Add(bundleName);
            FireAssetBundleLoaded(bundleName);
            return true;
        }
        else
        {
            string bundleName = "episode" + (int)episodeType + "levelbackgroundtextures";
            if (LoadedAssetBundles.Contains(bundleName))
            {
                UnityEngine.Debug.LogWarning(bundleName + " already loaded !!");
                FireAssetBundleLoaded(bundleName);
                return true;
            }
            UnityEngine.Debug.Log("Loaded Asset Bundle:" + bundleName);
            if (!CheckIfAssetBundleDownloaded(bundleName))
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load background textures for episode : " + episodeType);
                return false;
            }
            var sprites = new List<Sprite>(DownloadedAssetBundles[bundleName].LoadAllAssets<Sprite>());
            UnityEngine.Debug.Log(PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures.Length);
            for (int i = 0; i < sprites.Count; i++)
            {
                // Each episode owns a third of the array. With 30 slots, episode2 starts at (2 -
                // 1) * 10 = 10, so its third sprite goes to index 12.
                PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures[((int)episodeType - 1) * (PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures.Length / 3) + i] = sprites[i];
            }
            // Marking the bundle as loaded after copying the sprites makes later calls take the
            // early return above.
            LoadedAssetBundles.Add(bundleName);
            FireAssetBundleLoaded(bundleName);
            return true;
        }
    }
    public IEnumerator LoadBackgroundTexturesAsync(Enums.EpisodeTypes episodeType, bool isBonusLevel = false, bool loadFromAtlas = true)
    {
        if (isBonusLevel)
        {
            string bundleName = "episode" + (int)episodeType + "bonuslevelbackgroundtextures";
            if (LoadedAssetBundles.Contains(bundleName))
            {
                Debug.LogWarning(bundleName + " already loaded !!");
                FireAssetBundleLoaded(bundleName);
                yield break;
            }
        Debug.Log("Started loading bonus level backgrounds for " + episodeType + " asynchronously!");
            if (!CheckIfAssetBundleDownloaded(bundleName))
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load bonus level bacgkround textures asynchronously for episode : " + episodeType);
                // A bundle that isn't downloaded ends the coroutine without firing
                // AssetBundleLoaded, so listeners get no event for it.
                yield break;
            }
            // loadFromAtlas defaults to true and loads ready-made Sprite assets. Otherwise raw
            // Texture2D assets are wrapped into full-size sprites with a centred pivot.
            if (!loadFromAtlas)
            {
                AssetBundleRequest request = DownloadedAssetBundles[bundleName].LoadAllAssetsAsync<Texture2D>();
                yield return request;
                for (int i = 0; i < request.allAssets.Length; i++)
                {
                    var texture = (Texture2D)request.allAssets[i];
                    PouSmash.Instance.GamePanelView.LevelBgManager.BonusLevelBackgroundTextures[i] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            else
            {
                AssetBundleRequest request = DownloadedAssetBundles[bundleName].LoadAllAssetsAsync<Sprite>();
                yield return request;
                for (int i = 0; i < request.allAssets.Length; i++)
                {
                    PouSmash.Instance.GamePanelView.LevelBgManager.BonusLevelBackgroundTextures[i] = (Sprite)request.allAssets[i];
                }
            }
            LoadedAssetBundles.Add(bundleName);
            FireAssetBundleLoaded(bundleName);

        }
        else
        {
            string bundleName = "episode" + (int)episodeType + "levelbackgroundtextures";
            if (LoadedAssetBundles.Contains(bundleName))
            {
                Debug.LogWarning(bundleName + " already loaded !!");
                FireAssetBundleLoaded(bundleName);
                yield break;
            }

        Debug.Log("Started loading backgrounds for " + episodeType + " asynchronously!");
            if (!CheckIfAssetBundleDownloaded(bundleName))
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load bacgkround textures asynchronously for episode : " + episodeType);
                yield break;
            }
            // Same episode slicing as the synchronous loader: the slot is (episode - 1) * (Length
            // / 3) + i, whichever asset type is loaded.
            if (!loadFromAtlas)
            {
                AssetBundleRequest request =   DownloadedAssetBundles[bundleName].LoadAllAssetsAsync<Texture2D>();
                yield return request;
                for (int i = 0; i < request.allAssets.Length; i++)
                {
                    var texture = (Texture2D)request.allAssets[i];
                    PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures[((int)episodeType - 1) * (PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures.Length / 3) + i] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            else
            {
               AssetBundleRequest request =  DownloadedAssetBundles[bundleName].LoadAllAssetsAsync<Sprite>();
                yield return request;
                // The sprites are copied into a list first and then written to the episode's slots
                // in bundle order.
                List<Sprite> spriteList = new List<Sprite>();
                foreach (var item in request.allAssets)
                {
                    spriteList.Add((Sprite)item);
                }
                for (int i = 0; i < request.allAssets.Length; i++)
                {
                    PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures[((int)episodeType - 1) * (PouSmash.Instance.GamePanelView.LevelBgManager.LevelBackgroundTextures.Length / 3) + i] = spriteList[i];
                }
            }
            LoadedAssetBundles.Add(bundleName);
            FireAssetBundleLoaded(bundleName);
        }
    }
    public bool LoadEnemyPrefabs(Enums.EpisodeTypes episodeType, bool isBossBundle = false)
    {
        // The boss and enemy bundles share the same naming pattern. Downsizing appends "_short" to
        // the bundle name, but asset names are looked up here without a suffix.
        string bundleName = isBossBundle ? "episode" + (int)episodeType + "bosstextures" : "episode" + (int)episodeType + "enemytextures";
        if (UseDownsizedBundles)
        {
            bundleName += "_short";
        }
        // Unlike the background loaders, this one checks the download before the loaded list, so a
        // bundle missing from the cache fails even if it was marked loaded.
        if (!CheckIfAssetBundleDownloaded(bundleName))
        {
            if (isBossBundle == true)
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load boss prefabs and textures for episode : " + episodeType);
            }
            else {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load enemy prefabs and textures for episode : " + episodeType);
            }
            return false;
        }
        if (LoadedAssetBundles.Contains(bundleName))
        {
            UnityEngine.Debug.LogWarning(bundleName + " already loaded !!");
            FireAssetBundleLoaded(bundleName);
            return true;
        }
        switch (episodeType)
        {
            case Enums.EpisodeTypes.episode1:
                // One loop serves both the enemy and the boss bundle: every entry of the episode
                // list is looked up by name, and entries the bundle lacks return null and keep
                // their current prefab.
                foreach (var item in AssetManager.Episode1EnemyPrefabs)
                {
                    var prefab = GetAssetBundle(bundleName).LoadAsset<GameObject>(item.Name);
                    if (prefab != null)
                    {
                        item.EnemyPrefab = prefab;
                    }
                }
                break;
            case Enums.EpisodeTypes.episode2:
                foreach (var item in AssetManager.Episode2EnemyPrefabs)
                {
                    var prefab = GetAssetBundle(bundleName).LoadAsset<GameObject>(item.Name);
                    if (prefab != null)
                    {
                        item.EnemyPrefab = prefab;
                    }
                }
                break;
            case Enums.EpisodeTypes.episode3:
                foreach (var item in AssetManager.Episode3EnemyPrefabs)
                {
                    var prefab = GetAssetBundle(bundleName).LoadAsset<GameObject>(item.Name);
                    if (prefab != null)
                    {
                        item.EnemyPrefab = prefab;
                    }
                }
                break;
            // An unknown episode only logs an error; the bundle is still marked loaded below.
            default:
                UnityEngine.Debug.LogError("Unknown episode type!!");
                break;
        }
        if (isBossBundle == true)
        {
            UnityEngine.Debug.LogError(episodeType + " boss assets are loaded");
        }
        else {
            UnityEngine.Debug.LogError(episodeType + "  assets are loaded");
        }
        LoadedAssetBundles.Add(bundleName);
        FireAssetBundleLoaded(bundleName);
        return true;
    }
    public IEnumerator LoadEnemyPrefabsAsync(Enums.EpisodeTypes episodeType, bool isBossBundle = false)
    {
        string bundleName = isBossBundle ? "episode" + (int)episodeType + "bosstextures" : "episode" + (int)episodeType + "enemytextures";
        if (UseDownsizedBundles)
        {
            bundleName += "_short";
        }
        if (isBossBundle)
        {
            UnityEngine.Debug.LogWarning("Started loading boss prefabs and textures for " + episodeType + " asynchronously!");
        }
        else
        {
            UnityEngine.Debug.LogWarning("Started loading enemy prefabs and textures for " + episodeType + " asynchronously!");
        }
        // On a missing download the coroutine ends without firing AssetBundleLoaded. The caller in
        // LoadEpisodeAssetsAllAtOnceAsync then moves on to its next step.
        if (!CheckIfAssetBundleDownloaded(bundleName))
        {
            if (isBossBundle)
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load boss prefabs and textures asynchronously for episode : " + episodeType);
            }
            else
            {
                UnityEngine.Debug.LogError("AssetBundle was not downloaded! Failed to load enemy prefabs and textures asynchronously for episode : " + episodeType);
            }
            yield break;
        }
        if (LoadedAssetBundles.Contains(bundleName))
        {
            UnityEngine.Debug.LogWarning(bundleName + " already loaded !!");
            FireAssetBundleLoaded(bundleName);
            yield break;
        }
        switch (episodeType)
        {
            case Enums.EpisodeTypes.episode1:
                if (isBossBundle)
                {
                    // The boss bundle supplies a single asset. With downsizing on, its name gains
                    // "_ShortAnim"; the result is stored in the entry named Ani.
                    var request = UseDownsizedBundles?GetAssetBundle(bundleName).LoadAssetAsync<GameObject>("Ani_ShortAnim") : GetAssetBundle(bundleName).LoadAssetAsync<GameObject>("Ani");
                    yield return request;
                    GameObject go = (GameObject)request.asset;
                    this.AssetManager.Episode1EnemyPrefabs.Find(x => x.Name == "Ani").EnemyPrefab = (GameObject)request.asset;
                }
                else {
                    // The boss entry is skipped, so the enemy bundle fills only regular enemies.
                    // Each asset is awaited before the next one is requested.
                    foreach (var item in AssetManager.Episode1EnemyPrefabs)
                    {
                        if (item.Name == "Ani")
                        {
                            continue;
                        }
                        var request = UseDownsizedBundles? GetAssetBundle(bundleName).LoadAssetAsync<GameObject>(item.Name + "_ShortAnim") : GetAssetBundle(bundleName).LoadAssetAsync<GameObject>(item.Name);
                        yield return request;
                        if (request != null && request.asset != null)
                        {
                            item.EnemyPrefab = (GameObject)request.asset;
                        }
                        else {
                            // Only episode1 logs a missing asset; for all episodes a null result
                            // leaves the entry's previous prefab in place.
                            Debug.LogError("TRYING TO FORCE A NULL ASSET?");
                        }
                    }
                }
                break;
            case Enums.EpisodeTypes.episode2:
                if (isBossBundle)
                {
                    var request = UseDownsizedBundles? GetAssetBundle(bundleName).LoadAssetAsync<GameObject>("Sanshee_ShortAnim") : GetAssetBundle(bundleName).LoadAssetAsync<GameObject>("Sanshee");
                    yield return request;
                    GameObject go = (GameObject)request.asset;
                    // One boss asset is assigned to two entries, Sanshee and Jackuu, which is why
                    // both are skipped in the enemy loop below.
                    this.AssetManager.Episode2EnemyPrefabs.Find(x => x.Name == "Sanshee").EnemyPrefab = (GameObject)request.asset;
                    this.AssetManager.Episode2EnemyPrefabs.Find(x => x.Name == "Jackuu").EnemyPrefab = (GameObject)request.asset;
                }
                else {
                    foreach (var item in AssetManager.Episode2EnemyPrefabs)
                    {
                        if (item.Name == "Sanshee" || item.Name == "Jackuu")
                        {
                            continue;
                        }
                        var request = UseDownsizedBundles?  GetAssetBundle(bundleName).LoadAssetAsync<GameObject>(item.Name + "_ShortAnim") : GetAssetBundle(bundleName).LoadAssetAsync<GameObject>(item.Name);
                        yield return request;
                        if (request != null && request.asset != null)
                        {
                            item.EnemyPrefab = (GameObject)request.asset;
                        }
                    }
                }
                break;
            case Enums.EpisodeTypes.episode3:
                if (isBossBundle)
                {
                    var request = UseDownsizedBundles ? GetAssetBundle(bundleName).LoadAssetAsync<GameObject>("StoneBoss_ShortAnim") : GetAssetBundle(bundleName).LoadAssetAsync<GameObject>("StoneBoss");
                    yield return request;
                    GameObject go = (GameObject)request.asset;
                    this.AssetManager.Episode3EnemyPrefabs.Find(x => x.Name == "StoneBoss").EnemyPrefab = (GameObject)request.asset;
                }
                else {
                    foreach (var item in AssetManager.Episode3EnemyPrefabs)
                    {
                        // Only the StoneBoss entry is left out of the enemy loop; the boss branch
                        // above fills it.
                        if ( item.Name == "StoneBoss")
                        {
                            continue;
                        }
                        var request = UseDownsizedBundles ? GetAssetBundle(bundleName).LoadAssetAsync<GameObject>(item.Name + "_ShortAnim") : GetAssetBundle(bundleName).LoadAssetAsync<GameObject>(item.Name);
                        yield return request;
                        if (request != null && request.asset != null)
                        {
                            item.EnemyPrefab = (GameObject)request.asset;
                        }
                    }
                }
                break;
            default:
                UnityEngine.Debug.LogError("Unknown episode type!!");
                break;
        }
        if (isBossBundle)
        {
            UnityEngine.Debug.Log(episodeType + " boss assets are loaded asynchronously");
        }
        else
        {
            UnityEngine.Debug.Log(episodeType + "  assets are loaded asynchronously");
        }
        // Reached for every episode type, the unknown one included, so the bundle is marked loaded
        // whenever it was downloaded.
        LoadedAssetBundles.Add(bundleName);
        FireAssetBundleLoaded(bundleName);
        
    }
    public bool LoadAudioAssets(Enums.EpisodeTypes episodeType)
    {
        return true;
    }
    public IEnumerator LoadAudioAssetsAsync(Enums.EpisodeTypes episodeType)
    {
        string bundleName = "episode" + (int)episodeType + "audio";
        UnityEngine.Debug.Log("Started loading audio for " + episodeType + " asynchronously!");
        // Every asset in the audio bundle is loaded into memory, but nothing is stored and the
        // bundle isn't added to LoadedAssetBundles, so each call loads it again.
        AssetBundleRequest request  = GetAssetBundle(bundleName).LoadAllAssetsAsync();
        yield return request;
        FireAssetBundleLoaded(bundleName);
    }
    /// <summary>
    /// Returns true only for a bundle that is both loaded and cached. Such a bundle is unloaded and
    /// removed from both collections, so it must be downloaded again. unloadType is passed to
    /// AssetBundle.Unload, where true also destroys loaded assets.
    /// </summary>
    public bool UnloadAssetBundle(Enums.EpisodeTypes episodeType, Enums.AssetBundleTypes assetBundleType, bool unloadType = false)
    {
        string bundleName = string.Empty;
        switch (assetBundleType)
        {
            case Enums.AssetBundleTypes.None:
                UnityEngine.Debug.LogError("Wrong Asset Bundle Type!!");
                break;
            case Enums.AssetBundleTypes.EnemyTextures:
                bundleName = UseDownsizedBundles ? "episode" + (int)episodeType + "enemytextures_short" : "episode" + (int)episodeType + "enemytextures";
                break;
            case Enums.AssetBundleTypes.Backgrounds:
                bundleName = "episode" + (int)episodeType + "levelbackgroundtextures";
                break;
            case Enums.AssetBundleTypes.Videos:
                bundleName = "episode" + (int)episodeType + "videos";
                break;
            case Enums.AssetBundleTypes.Audio:
                bundleName = "episode" + (int)episodeType + "audio";
                break;
            case Enums.AssetBundleTypes.BonusLevelBackgrounds:
                bundleName = "episode" + (int)episodeType + "bonuslevelbackgroundtextures";
                break;
            case Enums.AssetBundleTypes.BossTextures:
                bundleName = UseDownsizedBundles ? "episode" + (int)episodeType + "bosstextures_short" : "episode" + (int)episodeType + "bosstextures";
                break;
            case Enums.AssetBundleTypes.Essentials:
                bundleName = "essentials";
                break;
            default:
                UnityEngine.Debug.LogError("Something went wrong creating bundlename for unloading asset bundle!");
                break;
        }
        // A bundle that was downloaded but never loaded is not touched and the method returns
        // false, so it stays cached.
        if (LoadedAssetBundles.Contains(bundleName))
        {
            if (DownloadedAssetBundles.ContainsKey(bundleName))
            {
                DownloadedAssetBundles[bundleName].Unload(unloadType);
            }
            else
            {
                // Being loaded but not cached makes the method return false without removing the
                // name from LoadedAssetBundles.
                UnityEngine.Debug.LogError("Asset bundle " + bundleName + "to unload wasn't downloaded in the first place! ");
                return false;
            }
            LoadedAssetBundles.Remove(bundleName);
            DownloadedAssetBundles.Remove(bundleName);
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Use enqueue = false if you don't use reliable connection, like when loading from menu or progression video. useQueue = true should only be used in loading panel where connection is essential
    /// </summary>
    /// <param name="assetBundleType"></param>
    /// <param name="episodeType"></param>
    /// <param name="enqueue"></param>
    public void DownloadAssetBundle(Enums.AssetBundleTypes assetBundleType, Enums.EpisodeTypes episodeType, bool enqueue = true)
    {
        string bundleName = string.Empty;
        switch (assetBundleType)
        {
            case Enums.AssetBundleTypes.Audio:
                bundleName = "episode" + (int)episodeType + "audio";
                break;
            case Enums.AssetBundleTypes.Backgrounds:
                bundleName = "episode" + (int)episodeType + "levelbackgroundtextures";
                break;
            case Enums.AssetBundleTypes.EnemyTextures:
                bundleName = UseDownsizedBundles ? "episode" + (int)episodeType + "enemytextures_short" : "episode" + (int)episodeType + "enemytextures";
                break;
            case Enums.AssetBundleTypes.Videos:
                bundleName = "episode" + (int)episodeType + "videos";
                break;
            case Enums.AssetBundleTypes.Essentials:
                bundleName = "essentials";
                break;
            case Enums.AssetBundleTypes.BonusLevelBackgrounds:
                bundleName = "episode" + (int)episodeType + "bonuslevelbackgroundtextures";
                break;
            case Enums.AssetBundleTypes.BossTextures:
                bundleName = UseDownsizedBundles ? "episode" + (int)episodeType + "bosstextures_short" : "episode" + (int)episodeType + "bosstextures";
                break;
            default:
                UnityEngine.Debug.LogError("Wrong asset bundle type!");
                break;
        }
        // The version comes from the versioning table and is used both for the URI and in the log
        // message.
        int version = AssetBundleVersioning._instance.GetAssetBundleVersion(bundleName);
        // The name is recorded before the cache check, so bundles that are already downloaded
        // still count toward the total size request.
        neccesaryAssetBundleNames.Add(bundleName);
        if (DownloadedAssetBundles.ContainsKey(bundleName))
        {
            UnityEngine.Debug.LogWarning("AssetBundle " + bundleName + " is already downloaded.  Version is: " + version);
            // A cached bundle fires AssetBundleDownloaded immediately instead of being queued;
            // during DownloadEpisodeAssetsAllAtOnce this happens before the chain handler is
            // subscribed, so it doesn't advance the queue.
            FireAssetBundleDownloaded(bundleName);
        }
        else {
            if (enqueue == false)
            {
                DownloadAssetBundle(bundleName, version);
            }
            else {
                // With enqueue true (the default) the bundle waits in the queue until
                // DownloadAssetBundlesFromQueue dequeues it.
                AssetBundlesToDownload.Enqueue(new AssetBundleVersioning.CreaAssetBundleEditorInformation(bundleName, version, true));
            }
        }
    }
    public void DownloadEpisodeAssetsAllAtOnce(List<Enums.EpisodeTypes> episodeTypeList, bool useQueue = true)
    {
        FireAssetBundleDownloadProgressStarted();
        for (int i = 0; i < episodeTypeList.Count; i++)
        {
            // Episodes other than episode3 also request their bonus backgrounds and the next
            // episode's enemy bundle. For [episode1], the requests are episode1 bonus backgrounds,
            // episode2 enemies, then episode1 backgrounds, boss and enemies, plus essentials when
            // not yet cached.
            if (episodeTypeList[i] != Enums.EpisodeTypes.episode3)
            {
                DownloadAssetBundle(Enums.AssetBundleTypes.BonusLevelBackgrounds, episodeTypeList[i], useQueue);
                DownloadAssetBundle(Enums.AssetBundleTypes.EnemyTextures, (Enums.EpisodeTypes)((int)episodeTypeList[i] + 1), useQueue);
           }
            DownloadAssetBundle(Enums.AssetBundleTypes.Backgrounds, episodeTypeList[i], useQueue);
            DownloadAssetBundle(Enums.AssetBundleTypes.BossTextures, episodeTypeList[i], useQueue);
            DownloadAssetBundle(Enums.AssetBundleTypes.EnemyTextures, episodeTypeList[i], useQueue);
        }
        // Essentials is requested only if it isn't cached, and only once per call however many
        // episodes are in the list.
        if (!CheckIfAssetBundleDownloaded("essentials"))
        {
            DownloadAssetBundle(Enums.AssetBundleTypes.Essentials, Enums.EpisodeTypes.none, useQueue);
        }
        // The handler is subscribed after all requests are made and before the first dequeue. Each
        // call adds another subscription, so a second call before the queue empties makes every
        // download advance the queue twice.
        if (useQueue)
        {
            AssetBundleDownloaded += AssetBundleController_AssetBundleDownloaded;
            DownloadAssetBundlesFromQueue();
        }
    }
    public IEnumerator GetTotalAssetBundleSizeCoroutine(Action<Dictionary<string, long>> callback)
    {
        Dictionary<string, long> totalAssetBundleSizeDict = new Dictionary<string, long>();
        // Reads the names recorded by the typed DownloadAssetBundle overload, so this gives
        // results only after those downloads were requested.
        List<string> neccesaryAssetBundleNames = GetNeccesaryAssetBundleNames();
        for (int i = 0; i < neccesaryAssetBundleNames.Count; i++)
        {
            string bundleName = neccesaryAssetBundleNames[i];
            int bundleVersion = AssetBundleVersioning._instance.GetAssetBundleVersion(bundleName);
            // Size requests run one after another. Duplicate names keep only their first size, and
            // bundles whose request fails are simply absent from the dictionary.
            yield return StartCoroutine(GetAssetBundleSizeOnly(bundleName, bundleVersion, bundleSize =>
            {
                if (!totalAssetBundleSizeDict.ContainsKey(bundleName))
                {
                    totalAssetBundleSizeDict.Add(bundleName, bundleSize);
                }
            }));
        }

        // The callback runs once after every name has been tried, even when the dictionary is
        // empty.
        if (callback != null)
        {
            callback(totalAssetBundleSizeDict);
        }
    }

    private List<string> GetNeccesaryAssetBundleNames()
    {
        return neccesaryAssetBundleNames;
    }
    #region EventFirers

    public void FireAssetBundleDownloaded(string assetBundleName)
    {
        // Each firer checks for subscribers, because invoking an event with none attached would
        // throw a NullReferenceException.
        if (AssetBundleDownloaded != null)
        {
            AssetBundleDownloaded(assetBundleName);
        }
    }
    public void FireAssetBundleLoaded(string assetBundleName)
    {
        if (AssetBundleLoaded != null)
        {
            AssetBundleLoaded(assetBundleName);
        }
    }
    public void FireAssetBundleDownloadStarted(string assetBundleName)
    {
        if (AssetBundleDownloadStarted != null)
        {
            AssetBundleDownloadStarted(assetBundleName);
        }
    }
    public void FireAssetBundleDownloadProgressStarted()
    {
        if (AssetBundleDownloadProgressStarted != null)
        {
            AssetBundleDownloadProgressStarted();
        }
    }
    public void FireAssetBundleDownloadProgressEnded()
    {
        if (AssetBundleDownloadProgressEnded != null)
        {
            AssetBundleDownloadProgressEnded();
        }
    }
    public void FireChakraAssetsAreFinishedLoadingAsync(Enums.EpisodeTypes episodeType)
    {
        if (ChakraAssetsAreFinishedLoadingAsync != null)
        {
            ChakraAssetsAreFinishedLoadingAsync(episodeType);
        }
    }
    public void FireChakraAssetsAreStartedLoadingAsync(Enums.EpisodeTypes episodeType)
    {
        if (ChakraAssetsAreStartedLoadingAsync != null)
        {
            ChakraAssetsAreStartedLoadingAsync(episodeType);
        }
    }
    #endregion
}
