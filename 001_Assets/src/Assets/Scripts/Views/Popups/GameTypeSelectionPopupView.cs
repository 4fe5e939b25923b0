/*
 * Open disables the survival button until the user's highest reached level meets the config's
 * unlock level, and once the popup is open it may show the survival-unlocked announcement. Both
 * mode buttons load the current episode's assets in a coroutine before handing off to
 * MapPanelView. Static events let other code react to a story or survival load starting and to the
 * announcement closing.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    // Opened by the map's Smash button: the campaign (the episode map) or survival.
    public class GameTypeSelectionPopupView : PopupView
    {
        public Button SurvivalButton;

        public SurvivalModeUnlockedPopupView SurvivalModeUnlockedPopupView;

        public static event System.Action StoryModeLoadStarted;

        public static event System.Action SurvivalModeLoadStarted;

        public static event System.Action SurvivalModeUnlockedPopupClosed;

        private bool IsSurvivalUnlocked
        {
            // Read again on each use, so it reflects progress made since the last open; reaching
            // exactly the required level unlocks survival.
            get { return _pouSmash.UserData.UserProgress.MaxAchievedLevelId >= _pouSmash.Config.unlockSurvivalRequiredLevel; }
        }

        protected override void Open(NavParams navParams)
        {
            SurvivalButton.interactable = IsSurvivalUnlocked;

            base.Open(navParams);
        }

        protected override void OnOpened()
        {
            base.OnOpened();

            // The survival tutorial step waits for this announcement to be closed.
            if (IsSurvivalUnlocked && _pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.UnlockSurvival)
            {
                // The callback raises SurvivalModeUnlockedPopupClosed once the announcement
                // closes.
                SurvivalModeUnlockedPopupView.Open(FireSurvivalModeUnlockedPopupClosed);
            }
        }

        public void OnCampaignButtonClick()
        {
            // The story event fires before the assets load, while the survival event fires only in
            // LoadSurvival, after they have loaded.
            if (StoryModeLoadStarted != null)
                StoryModeLoadStarted();

            LoadCurrentEpisodeAssets(_pouSmash.MapPanelView.LoadEpisode);
        }

        public void OnSurvivalButtonClick()
        {
            LoadCurrentEpisodeAssets(LoadSurvival);
        }

        // The chosen chakra's assets, which the login loaded only for the highest reached one.
        private void LoadCurrentEpisodeAssets(System.Action onLoaded)
        {
            MELRETRACoroutineController.StartChildCoroutine(
                _pouSmash.AssetBundleController.LoadEpisodeAssetsAllAtOnceAsync(_pouSmash.EpisodeController.CurrentEpisode, onLoaded));
        }

        public void LoadSurvival()
        {
            if (SurvivalModeLoadStarted != null)
                SurvivalModeLoadStarted();

            _pouSmash.MapPanelView.LoadSurvival();
        }

        private void FireSurvivalModeUnlockedPopupClosed()
        {
            if (SurvivalModeUnlockedPopupClosed != null)
                SurvivalModeUnlockedPopupClosed();
        }
    }
}
