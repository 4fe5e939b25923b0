/*
 * Lists the shields of the current episode and reacts when one is bought. While it is open,
 * CreaButton multiple presses are turned off; Close and OnDisable turn them back on. A successful
 * purchase opens a confirm popup. When that confirm popup closes, this popup closes in turn. After
 * closing, the handler is removed and the game panel's shield view is re-initialized if the user
 * now owns a shield.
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
    public class ShieldPopupView : PopupView
    {
        public List<ShieldItemView> ShiledItemsList;

        /// <summary>
        /// Restores multiple presses even when the object is disabled without Close running.
        /// </summary>
        private void OnDisable()
        {
	        CreaButton.EnableMultiplePress(true);
        }

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
	        CreaButton.EnableMultiplePress(false);
            // The static event is subscribed on each Open and unsubscribed in OnClosed; skipping
            // either would leave stale or duplicate handlers.
            ShieldItemView.PurchaseShieldCompleted += ShieldItemView_PurchaseShieldCompleted;
	        InitShiledItems();
        }

        protected override void Close()
        {
            base.Close();
	        CreaButton.EnableMultiplePress(true);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            ShieldItemView.PurchaseShieldCompleted -= ShieldItemView_PurchaseShieldCompleted;
            // The in-game shield view is refreshed only when the user holds a shield after the
            // popup has closed.
            if (_pouSmash.UserData.DoesUserHaveShield())
            {
                _pouSmash.GamePanelView.ShieldView.InitShield();
            }
        }

        public void InitShiledItems()
        {
            int currentEpisodeIndex = (int) _pouSmash.EpisodeController.CurrentEpisode;


            for (int i = 0; i < ShiledItemsList.Count; i++)
            {
                // The episode index goes through byte into EpisodeTypes; this list passes true as
                // the second argument, where ShieldScreenPopupView passes false.
                ShiledItemsList[i].InitShieldItem((EpisodeTypes)(byte)currentEpisodeIndex,true);
            }
        }
        

        /// <summary>
        /// Failed purchases are ignored. The Closed handler is added before the confirm popup opens
        /// so its closing is caught.
        /// </summary>
        private void ShieldItemView_PurchaseShieldCompleted(bool isSuccessful, int shieldType)
        {
            if (!isSuccessful)
                return;
	        
            Nav.Popup.Closed += ConfirmPopup_Closed;

            string shieldTypeName;

            shieldTypeName = ScriptLocalization.Get("Game_Shield_Name_" + shieldType);
            var  scp3 = new ConfirmPopupParams(string.Format(ScriptLocalization.Common_Shield_PurchaseSuccess,shieldTypeName),ScriptLocalization.Common_Close);
            Nav.Popup.Open(scp3,true);
            Debug.LogError("Shield - Confirm Popup Opened");
        }

        /// <summary>
        /// Only the confirm popup's closing matters. The handler unsubscribes so it runs once, then
        /// closes this shield popup.
        /// </summary>
        private void ConfirmPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.ConfirmPopup)
                return;

            Debug.LogError("Shield - Confirm Popup Closed");
            Nav.Popup.Closed -= ConfirmPopup_Closed;

            Nav.Popup.Close(ContentType.ShieldPopup);
        }

        public void OnContinueButtonClick()
        {
            Nav.Popup.Close(ContentType.ShieldPopup);
            
        }
    }
}
