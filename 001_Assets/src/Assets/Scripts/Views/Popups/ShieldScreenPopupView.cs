/*
 * Shows the shields of one episode, chosen with a row of buttons, one per episode. Buttons are
 * enabled only up to the highest episode the user has reached. The selected button is scaled up
 * with LeanTween and the previous one is scaled back. A successful purchase opens a confirm popup
 * and marks only the bought shield as owned. Episode numbers start at 1, so episode n uses the
 * button at list index n - 1.
 */
using System.Collections.Generic;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class ShieldScreenPopupView : PopupView
    {
        
        public List<ShieldItemView> ShieldItemsList;
        public List<Button> ChakraButtons;
        /// <summary>
        /// -1 means no button has been highlighted yet; otherwise it holds the 1-based episode
        /// whose button is at index value - 1.
        /// </summary>
        private int _pressedChakraButtonIndex = -1;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            // Subscribed on every Open and removed in OnClosed.
            ShieldItemView.PurchaseShieldCompleted += ShieldItemView_PurchaseShieldCompleted;
            InitShieldScreen(_pouSmash.EpisodeController.CurrentEpisode);

            InitChakraButtons();
        }

        

        protected override void OnClosed()
        {
            ShieldItemView.PurchaseShieldCompleted -= ShieldItemView_PurchaseShieldCompleted;
            base.OnClosed();
            
        }

        private void InitShieldScreen(EpisodeTypes episodeType)
        {
            for (int i = 0; i < ShieldItemsList.Count; i++)
            {
                ShieldItemsList[i].InitShieldItem(episodeType, false);
            }
        }
        

        /// <summary>
        /// Opens the success confirm popup, then gives the ownership sign only to the item whose
        /// ShieldType matches the bought id and clears it on all others.
        /// </summary>
        private void ShieldItemView_PurchaseShieldCompleted(bool isSuccessful, int shieldType)
        {
            if (!isSuccessful)
                return;

            string shieldTypeName;

            shieldTypeName = ScriptLocalization.Get("Game_Shield_Name_" + shieldType);
            var  scp3 = new ConfirmPopupParams(string.Format(ScriptLocalization.Common_Shield_PurchaseSuccess,shieldTypeName),ScriptLocalization.Common_Close);
            Nav.Popup.Open(scp3,true);
            for (int i = 0; i < ShieldItemsList.Count; i++)
            {
                ShieldItemsList[i].SetOwnerShipSign(ShieldItemsList[i].ShieldType == shieldType);
            }
        }

        /// <summary>
        /// Button i - 1 is enabled when the max reached episode is at least i. With 4 buttons and
        /// max episode 2, buttons 0 and 1 are enabled and 2 and 3 are not. The current episode is
        /// then highlighted.
        /// </summary>
        private void InitChakraButtons()
        {
            EpisodeTypes maxReachedEpisode = PousmashUtil.GetMaxReachedEpisode(_pouSmash.UserData.UserProgress.MaxAchievedLevelId);

            for (int i = 1; i <= ChakraButtons.Count; i++)
            {
                if ((int) maxReachedEpisode >= i)
                {
                    ChakraButtons[i - 1].interactable = true;
                }
                else
                {
                    ChakraButtons[i - 1].interactable = false;
                }
            }

            SetChakraButtonPressed((int) _pouSmash.EpisodeController.CurrentEpisode);
        }

        /// <summary>
        /// Moves the highlight, then reloads every item for the chosen episode, cast through byte
        /// into EpisodeTypes.
        /// </summary>
        public void OnChakraButtonPressed(int episodeIndex)
        {
	        Debug.LogError(episodeIndex);
            SetChakraButtonPressed(episodeIndex);
            InitShieldScreen((EpisodeTypes) (byte) episodeIndex);
        }

        /// <summary>
        /// episodeIndex must be between 1 and ChakraButtons.Count or indexing throws. The old
        /// button shrinks back to scale 1 only when a different one is chosen. The new one grows to
        /// 1.25 over 0.1 seconds, even if it is the same button.
        /// </summary>
        private void SetChakraButtonPressed(int episodeIndex)
        {
            if (_pressedChakraButtonIndex >= 0 && _pressedChakraButtonIndex != episodeIndex)
            {
                LeanTween.scale(ChakraButtons[_pressedChakraButtonIndex-1].gameObject, Vector2.one, 0.1f).setEase(LeanTweenType.easeOutBack);
            }

            _pressedChakraButtonIndex = episodeIndex;

            LeanTween.scale(ChakraButtons[_pressedChakraButtonIndex - 1].gameObject, (Vector2.one * 1.25f), 0.1f)
                .setEase(LeanTweenType.easeInBack);
        }
    }
}
