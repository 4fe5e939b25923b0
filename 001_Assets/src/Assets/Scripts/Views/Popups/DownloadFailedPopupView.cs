/*
 * Try Again reopens the loading scene when asset bundles are still queued for download, and closes
 * the popup either way.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Navigation.Models;

namespace Assets.Scripts.Views.Popups
{
    public class DownloadFailedPopupView : PopupView
    {
        /* BUTTON CLICK EVENTS OF SCREEN */
        public void OnTryAgainButtonClick()
        {
            if (PouSmash.Instance.AssetBundleController.AssetBundlesToDownload.Count > 0)
            {
                LoadingController.Instance.OpenLoadingScene();
            }

            base.Close();
        }
    }
}
