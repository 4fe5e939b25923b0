/*
 * Keeps a loading popup open while episode asset bundles download, and closes it once every bundle
 * the player needs is present. It listens to the controller's download event only while enabled.
 * Each notification rebuilds the list of required bundle names and checks the whole list.
 */
using Assets.Scripts;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class AssetBundleLoadingPopupView : PopupView
{

    public void OnEnable()
    {
        Assets.Scripts.PouSmash.Instance.AssetBundleController.AssetBundleDownloaded += AssetBundleController_AssetBundleDownloaded;
    }

    public void OnDisable()
    {
        Assets.Scripts.PouSmash.Instance.AssetBundleController.AssetBundleDownloaded -= AssetBundleController_AssetBundleDownloaded;
    }

    private void AssetBundleController_AssetBundleDownloaded(string assetBundleName)
    {
        // The reached episode is capped at 3, so a player in episode 5 still needs only the
        // bundles for episodes 1 to 3.
        var currentEpisode = (EpisodeTypes)Mathf.Min((byte)3, (byte)Assets.Scripts.PouSmash.Instance.UserData.UserProgress.MaxAchievedLevelId.GetMaxReachedEpisode());
        var remainingAssetBundleList = new System.Collections.Generic.List<string>();
        // Four names are added per episode, numbered from 1; two episodes give eight names.
        for (int i = 0; i < (byte)currentEpisode; i++)
        {
            remainingAssetBundleList.Add("episode" + (i + 1) + "enemytextures");
            remainingAssetBundleList.Add("episode" + (i + 1) + "levelbackgroundtextures");
            remainingAssetBundleList.Add("episode" + (i + 1) + "audioassets");
            remainingAssetBundleList.Add("episode" + (i + 1) + "videos");
        }

        // The name of the bundle just downloaded is not used; the popup closes only when the whole
        // list is reported as downloaded.
        if (Assets.Scripts.PouSmash.Instance.AssetBundleController.CheckIfMultipleAssetBundlesAreDownloaded(remainingAssetBundleList))
        {
            Nav.Popup.Close(ContentType.AssetBundleLoadingPopupView);
        }
    }

}
