/*
 * Holds the shared HUD elements and handles their clicks, mostly by opening popups through
 * Nav.Popup or by driving panels on the PouSmash singleton. Awake ties the info button to the
 * island map's open and close events. OnEnable and OnDisable pair the ShieldView.ShieldIsDied
 * subscription. The smash button is debounced with _canPressSmash, which is reset either by a 1.5
 * second timer or when the game-type selection popup reports that it opened. The spell-slot
 * helpers collect the ids of assigned slots and pair them with owned amounts for level-finish
 * data.
 */
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.DTOs.FinishLevelData;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Game;
using Assets.Scripts.MainMenu.Settings;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Game;
using Assets.Scripts.MainMenu.Settings;
using Assets.Scripts.Navigation;

namespace Assets.Scripts.Common
{
    public class CommonUIController : MonoBehaviour
    {
        public BaseHealthController BaseHealthController;
        public PopupManager PopupManager;
        public GameObject NavTransparentBg;
        public Transform BackButton;

        public View_MainMenu_Settings SettingsView;
        public RectTransform BottomButtons;
        public RectTransform SettingsButton;
        public RectTransform InfoButton;
        public RectTransform PauseButton;
        public RectTransform StoreButton;
        public RectTransform SendMailButton;
        public RectTransform CommonBlockableMask;
        public InGameUiObejcts InGameUiObjects;
        public PanelManager PanelManager;

        public List<SpellBaseSlot> SpellSlots;

        public Slider LoadingSlider;

        /// <summary>
        /// Debounce flag for OnSmashButtonClick; it is false from a handled press until the timer
        /// fires or the selection popup opens.
        /// </summary>
        private bool _canPressSmash = true;

        /// <summary>
        /// Reads PouSmash.Instance on every access, so it is null whenever the singleton does not
        /// exist yet.
        /// </summary>
        private PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }


        #region UNITY_ENGINE

        private void Awake()
        {
            // When the singleton is absent at Awake, the island map events are not subscribed, and
            // the info button is then not toggled by them.
            if (_pouSmash != null)
            {
                _pouSmash.MapPanelView.IslandMapController.IslandMapOpened += OnIslandMap_Opened;
                _pouSmash.MapPanelView.IslandMapController.IslandMapClosed += OnIslandMap_Closed;
            }
        }

        private void OnEnable()
        {
            ShieldView.ShieldIsDied += ShieldViewOnShieldIsDied;
        }

        private void OnDisable()
        {
            ShieldView.ShieldIsDied -= ShieldViewOnShieldIsDied;
        }

        /// <summary>
        /// The shield bar is hidden and the base health bar shown before the shield object is
        /// deactivated, so the HUD switches to base health in the same frame.
        /// </summary>
        private void ShieldViewOnShieldIsDied()
        {
            _pouSmash.GamePanelView.ShieldView.HideShieldHealthBar();
            _pouSmash.CommonUiController.BaseHealthController.ShowHealthBar();

            _pouSmash.GamePanelView.ShieldView.gameObject.SetActive(false);
        }

        #endregion

        public void OnBackButtonClicked()
        {
        }

        public void SetInGameUiFeatures(bool isActive)
        {
            _pouSmash.CommonUiController.SettingsButton.gameObject.SetActive(isActive);
        }

        public void PurchaseItemClick()
        {
            Nav.Popup.Open(ContentType.StoreChi);
        }

        public void MusicToggleClick()
        {
        }

        public void SoundToggleClick()
        {
        }

        public void OnInformationButtonClick()
        {
            Nav.Popup.Open(ContentType.IslandMapInformationPopup);
        }

        public void OnPauseButtonClick()
        {
            // Clicks outside the InGame state are ignored. Pausing the "Enemy" clock stops enemy
            // timing while the menu is open; nothing in this class unpauses it.
            if (GamePanelView.CurrentGameState != GameStates.InGame) return;

            _pouSmash.TimeKeeper.Clock("Enemy").paused = true;
            Nav.Popup.Open(ContentType.InGameMenu);
        }

        public void ArrangeGameButtons(bool isActive)
        {
            // The pause button needs both isActive and a tutorial step past HitColors. For
            // example, during HitColors itself the button stays hidden even when isActive is true.
            PauseButton.gameObject.SetActive(isActive && _pouSmash.TutorialManager.CurrentTutorialStep > TutorialSteps.HitColors);
        }

        public void ArrangeCommonUIButtons(bool isActive)
        {
            SettingsView.gameObject.SetActive(isActive);
            // The mail button is shown only when isActive and the server config's sendMailStatus
            // are both true.
            SendMailButton.gameObject.SetActive(isActive && _pouSmash.Config.sendMailStatus);
        }

        public void BackButtonClick()
        {
            // Acts only while the map panel is the active panel; on any other panel the click does
            // nothing.
            if (PanelManager.ActivePanelView.ContentType != ContentType.MapPanel) return;

            BackButton.gameObject.SetActive(false);
            // The back button is hidden before the transition starts. The callback swaps the
            // episode map for the earth map only if the episode map is still the active view at
            // that point.
            _pouSmash.TransitionAnimationController.PlayAnimation(0f, () =>
            {
                if (_pouSmash.MapPanelView.ActiveView == _pouSmash.MapPanelView.EpisodeMap.gameObject)
                {
                    _pouSmash.MapPanelView.HideEpisodeMap();
                    _pouSmash.MapPanelView.ShowEarthMap();
                }
            }, false);
        }

        public void PlayButtonClick()
        {
            _pouSmash.AudioController.PlaySpecialButtonAudio(ButtonType.PlayButton);
            Nav.Popup.Close(ContentType.IslandMapFirstTimePopup);
        }

        public void OnTestCinematicButtonClick()
        {
            var cinematicPopupParams = new CinematicPopupParams(cinematicType: CinematicType.LevelEnd);

            Nav.Popup.OpenPopup(cinematicPopupParams);
        }

        public void OnUpgradeButtonClick()
        {
            Nav.Popup.OpenPopup(ContentType.UpgradePopup);
        }

        public void OnEnemiesButtonClick()
        {
            Nav.Popup.Open(ContentType.EnemyMenu);
        }

        public void OnAchievementButtonClick()
        {
            Nav.Popup.Open(ContentType.AchievementScreen);
        }

        public void OnLeaderboardButtonClick()
        {
            Nav.Popup.OpenPopup(new LeaderboardScreenParams(false));
        }

        public void OnSmashButtonClick()
        {
            // A second press is dropped until the flag is reset, which avoids requesting the
            // selection popup twice.
            if (!_canPressSmash) return;

            _canPressSmash = false;

            // The timer re-enables pressing after 1.5 s even if the selection popup never opens.
            MELRETRACoroutineController.DoAfterGivenTime(1.5f, () => { _canPressSmash = true; });

            _pouSmash.MapPanelView.ShowGameTypeSelection();
            // Subscribing after the request lets the handler catch the Opened event for the
            // selection popup.
            Nav.Popup.Opened += GameTypeSelectionPopup_OnOpened;
        }

        private void GameTypeSelectionPopup_OnOpened(ContentType contentType)
        {
            // Other popups opening leave the handler subscribed; it removes itself only for
            // GameTypeSelectionPopup.
            if (contentType != ContentType.GameTypeSelectionPopup)
                return;

            Nav.Popup.Opened -= GameTypeSelectionPopup_OnOpened;
            _canPressSmash = true;
        }

        public void OnSendMailButtonClicked()
        {
            Nav.Popup.Open(ContentType.SendMailPopup);
        }

        public void ShowCommonBlockableBg()
        {
            CommonBlockableMask.gameObject.SetActive(true);
        }

        public void HideCommonBlockableBg()
        {
            CommonBlockableMask.gameObject.SetActive(false);
        }

        private void OnIslandMap_Opened()
        {
            InfoButton.gameObject.SetActive(true);
        }

        private void OnIslandMap_Closed()
        {
            InfoButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the spell type of each slot, in slot order, skipping values of zero or below.
        /// For example, slots holding 3, 0 and 5 yield [3, 5].
        /// </summary>
        public List<int> GetAssignedSlotSpellIds()
        {
            List<int> spellIds = new List<int>();

            foreach (SpellBaseSlot slot in SpellSlots)
            {
                if (slot.PlayerSpellType <= 0)
                    continue;

                spellIds.Add((int)slot.PlayerSpellType);
            }

            return spellIds;
        }

        public List<FinishLevelSpellDTO> GetAssignedSlotSpells()
        {
            List<FinishLevelSpellDTO> spells = new List<FinishLevelSpellDTO>();

            List<int> spellIds = GetAssignedSlotSpellIds();
            foreach (int id in spellIds)
            {
                // Converts the id back to the enum through byte; for example, id 3 becomes type 3.
                PlayerSpellTypes type = (PlayerSpellTypes)(byte)id;

                // Spells the user has no record for are skipped, so the result can be shorter than
                // the id list.
                if (!_pouSmash.UserData.UserSpells.ContainsKey(type))
                    continue;

                spells.Add(new FinishLevelSpellDTO(id, _pouSmash.UserData.UserSpells[type].amount));
            }

            return spells;
        }
    }
}
