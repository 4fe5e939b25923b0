/*
 * Shows the details of one spell type taken from the open parameters, and closes itself when a
 * confirmation popup closes. The Closed subscription made in Open is removed either by that
 * handler or in OnClosed.
 */
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class BuySpellInfoPopupView : PopupView
    {
        public SpellItemView SpellItemView;

        private PlayerSpellTypes _spellType;

        protected override void Open(NavParams navParams)
        {
            // A direct cast, so parameters of another type throw here.
            var popupNavParams = (BuySpellInfoPopupParams)navParams;
            _spellType = popupNavParams.SpellType;
            SpellItemView.InitSpellItem(popupNavParams.SpellType);

            Nav.Popup.Closed += PopupOnClosed;

            base.Open(navParams);
        }

        private void PopupOnClosed(ContentType contentType)
        {
            if (contentType != ContentType.ConfirmPopupView)
                return;

            // Other popups' closes are ignored; only a ConfirmPopupView close unsubscribes and
            // closes this popup.
            Nav.Popup.Closed -= PopupOnClosed;

            Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Nav.Popup.Closed -= PopupOnClosed;
        }

    }
}
