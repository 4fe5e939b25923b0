/*
 * Shows one shield's icon, cost, name, description and hit points from ShieldInfoPopupParams and
 * reports purchase clicks through a static event. The cost comes from the shield table of the
 * current episode, while the hit points come from the table of the episode in the params. When the
 * user can't afford the shield, this popup closes and the store popup opens instead, and no event
 * is raised.
 */
using System;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class ShieldInfoPopupView : PopupView
    {
        /// <summary>
        /// Static, so any subscriber hears clicks from whichever instance is open. Its argument is
        /// shieldType &lt; 2.
        /// </summary>
        public static event Action<bool> PurchaseButtonClickedEvent;
        public Image ShieldImage;
        public Text ChiAmount;
        public Text ShieldName;
        public Text ShieldHitPointText;
        public Text ShieldDesc;
        /// <summary>
        /// Shield id saved in Open so PurchaseButtonClicked can look up the cost again.
        /// </summary>
        int shieldType;

        /// <summary>
        /// navParams must be a ShieldInfoPopupParams, or the cast throws. All UI is filled before
        /// base.Open runs.
        /// </summary>
        protected override void Open(NavParams navParams)
        {
            var scpParams = (ShieldInfoPopupParams) navParams;
            EpisodeTypes shieldEpisode = scpParams.ShieldEpisode;
            int selectedEpisodeIndex = (int) _pouSmash.EpisodeController.CurrentEpisode;
            shieldType = scpParams.ShieldId;
            ShieldImage.sprite = _pouSmash.GeneralSpriteHandler.GetShieldIconWithId(shieldEpisode,scpParams.ShieldId);
            // "{0:n0}" groups thousands and drops decimals, so a cost of 1500 shows as "x1,500" in
            // a culture that groups with commas.
            ChiAmount.text = string.Format("x{0:n0}",
                _pouSmash.EpisodeShields[(int) _pouSmash.EpisodeController.CurrentEpisode]
                    .EpisodeShieldsDictionary[scpParams.ShieldId].Cost);
            // Localization keys are built from the id; id 3 reads "Game_Shield_Name_3" and
            // "Game_Shield_Desc_3".
            ShieldName.text = ScriptLocalization.Get("Game_Shield_Name_" + scpParams.ShieldId);
            ShieldDesc.text = ScriptLocalization.Get("Game_Shield_Desc_" + scpParams.ShieldId);
            ShieldHitPointText.text = _pouSmash.EpisodeShields[(int) scpParams.ShieldEpisode]
                .EpisodeShieldsDictionary[shieldType].Stat.Health.ToString();
            base.Open(navParams);
        }

        /// <summary>
        /// Affordability is checked against the current episode's cost at click time. If it passes,
        /// the event receives true for ids 0 and 1 and false for any higher id.
        /// </summary>
        public void PurchaseButtonClicked()
        {
            int cost = _pouSmash.EpisodeShields[(int) _pouSmash.EpisodeController.CurrentEpisode]
                .EpisodeShieldsDictionary[shieldType].Cost;
            if (!_pouSmash.UserData.CheckCostIsAffordable(cost))
            {
                Nav.Popup.CloseAndDo(() => Nav.Popup.Open(ContentType.StorePopup));
                return;
            }

            PurchaseButtonClickedEvent?.Invoke(shieldType < 2);
        }

        protected override void OnOpened()
        {
            base.OnOpened();

  
        }
        
        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            // The shield items listen to the purchase button for one opening only.
            PurchaseButtonClickedEvent = null;
        }
    }
}
