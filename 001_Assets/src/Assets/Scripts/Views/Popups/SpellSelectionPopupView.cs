/*
 * Shows the player's owned spells in a row of fixed slots during play, over a transparent
 * background. Open first clears spell slots whose spell has run out, resets every slot to a
 * locked, empty look, and then fills slots in order with each owned spell except None. Close hides
 * the background and calls ArrangeInGameUiObjects again with false for its first argument.
 */
using System.Collections.Generic;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    public class SpellSelectionPopupView : PopupView
    {
        #region public variables
        public GameObject SpellSlotItemPrefab;
        public RectTransform SpellSlotItemsContainer;
        public GameObject TransparentBackgroundObject;
        /// <summary>
        /// Fixed slots set in the inspector; there must be at least as many as owned spells other
        /// than None, or indexing fails.
        /// </summary>
        public List<SpellSlotItem> SpellSlotItemList;
        #endregion public variables

        #region PopupView overrides
        protected override void Open(NavParams navParams)
        {
            if (TransparentBackgroundObject == null)
            {
                // Falls back to the shared navigation background when none was assigned in the
                // inspector.
                TransparentBackgroundObject = PouSmash.Instance.CommonUiController.NavTransparentBg;
            }
            CheckSpellSlotRequirements();
            base.Open(navParams);
            int cachedAmount = PouSmash.Instance.UserData.UserSpells.Count;

            for (int i = 0; i < SpellSlotItemList.Count; i++)
            {
                SpellSlotItemList[i].SpellIcon.enabled = false;
                SpellSlotItemList[i].SpellAmountObjects.gameObject.SetActive(false);
                SpellSlotItemList[i].SpellSlotBackground.enabled = true;
                SpellSlotItemList[i].LockedGameObject.SetActive(true);
            }

            // Advances only for real spells, so None leaves no gap in the slot row.
            int slotIndex = 0;
            foreach (KeyValuePair<PlayerSpellTypes,UserSpell> keyValue in PouSmash.Instance.UserData.UserSpells)
            {
                if (keyValue.Key != PlayerSpellTypes.None)
                {
                    SpellSlotItemList[slotIndex].InitiliazeSpellSlot(keyValue.Key);
                    slotIndex++;
                }
                PouSmash.Instance.CommonUiController.InGameUiObjects.ArrangeInGameUiObjects(true, true);
                TransparentBackgroundObject.gameObject.SetActive(true);
            }
        }

        protected override void Close()
        {
            base.Close();
            TransparentBackgroundObject.gameObject.SetActive(false);
            PouSmash.Instance.CommonUiController.InGameUiObjects.ArrangeInGameUiObjects(false, true);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
        }
        #endregion PopupView overrides
        /// <summary>
        /// Removes the active spell from any in-game slot whose owned amount is zero or less; slots
        /// for spells the user does not own are left as they are.
        /// </summary>
        private void CheckSpellSlotRequirements()
        {
            foreach (SpellBaseSlot spellSlot in _pouSmash.CommonUiController.SpellSlots)
            {
                if (_pouSmash.UserData.UserSpells.ContainsKey(spellSlot.PlayerSpellType) && _pouSmash.UserData.UserSpells[spellSlot.PlayerSpellType].amount <= 0)
                {
                    spellSlot.RemoveActiveSpell();
                }
            }
        }
    }
}
