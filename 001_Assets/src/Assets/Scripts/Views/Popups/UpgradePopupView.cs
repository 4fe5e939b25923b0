/*
 * Acts as a hub popup that only forwards its button clicks to Nav.Popup, each one naming the popup
 * to show next: skills, spells, aura skins or shields. The aura button goes through
 * Nav.Popup.Open, while the others use OpenPopup.
 */
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class UpgradePopupView : PopupView
    {
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }

        public void OnSkillsButtonClick()
        {
            Nav.Popup.OpenPopup(ContentType.SkillsPopup);
        }

        public void OnSpellsButtonClick()
        {
            Nav.Popup.OpenPopup(ContentType.SpellsPopup);
        }

        public void OnAuraButtonClick()
        {
            Nav.Popup.Open(ContentType.AuraSkinsPopup);
        }

        public void OnShieldButtonClick()
        {
            Nav.Popup.OpenPopup(ContentType.ShieldsPopup);
        }
    }
}
