/*
 * Binds one of the shared in-game spell slots to a spell that has an amount in the game panel's
 * amount table, either from a drop onto the slot or from a direct AssignSpell call, and reports
 * the result through DropSpellCompleted. Assigning takes the spell out of any other slot and hands
 * this slot's amount text to the spell's SpellItem, so that item's label updates show here. A
 * press is passed to that SpellItem only while the slot is usable, the amount is positive and the
 * game is running and not paused.
 */
using System;
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Spells
{
    /// <summary>
    /// An in-game spell slot: takes the spell dropped on it in the spell selection and casts that spell when pressed.
    /// </summary>
    public class SpellBaseSlot : MonoBehaviour, IDropHandler
    {
        // Whether the drop was taken, and the spell dropped
        public static event Action<bool, PlayerSpellTypes> DropSpellCompleted;

        public Image SpellIcon;
        public Text SpellAmountText;
        public Button SpellButton;

        public PlayerSpellTypes PlayerSpellType { get; private set; }

        private SpellItem _spellItem;
        /// <summary>
        /// Starts true; SetSpellUseStatus changes it together with the button's interactable state.
        /// </summary>
        private bool _isSpellUsable = true;

        private PouSmash _pouSmash => PouSmash.Instance;

        private void Awake()
        {
            if (SpellButton != null)
            {
                SpellButton.onClick.AddListener(OnSpellSlotClick);
            }
        }

        private void OnEnable()
        {
            SpellScreenView.PurchaseSpellCompleted += SpellScreenView_PurchaseSpellCompleted;
        }

        private void OnDisable()
        {
            SpellScreenView.PurchaseSpellCompleted -= SpellScreenView_PurchaseSpellCompleted;
        }

        // A spell bought in the spell selection: the slot shows the amount the player now has.
        private void SpellScreenView_PurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount)
        {
            UpdateSpellAmount();
        }

        public void OnDrop(PointerEventData eventData)
        {
            // Only a dragged object with a SpellSlotItem on itself or a parent counts; any other
            // drop is ignored and raises no event.
            var spellSlotItem = eventData.pointerDrag == null ? null : eventData.pointerDrag.GetComponentInParent<SpellSlotItem>();

            if (spellSlotItem != null)
            {
                AssignSpell(spellSlotItem.SpellType);
            }
        }

        public void AssignSpell(PlayerSpellTypes spellType)
        {
            int amount;
            // A spell missing from the table, or with an amount of 0 or less, is refused: the
            // event reports failure and the slot keeps its current spell.
            if (!_pouSmash.GamePanelView.SpellAmountDict.TryGetValue(spellType, out amount) || amount <= 0)
            {
                FireDropSpellCompleted(false, spellType);
                return;
            }

            // A spell sits in one slot only.
            foreach (var slot in _pouSmash.CommonUiController.SpellSlots)
            {
                if (slot != this && slot.PlayerSpellType == spellType)
                {
                    slot.RemoveActiveSpell();
                }
            }

            // Clears this slot's previous spell and releases its label before the new spell is
            // set.
            RemoveActiveSpell();

            PlayerSpellType = spellType;
            _spellItem = _pouSmash.GamePanelView.SpellItemList.Find(spellItem => spellItem.SpellType == spellType);

            if (_spellItem != null)
            {
                // The SpellItem now writes into this slot's text; RemoveActiveSpell later clears
                // this, but only while the label still points here.
                _spellItem.AmountLabel = SpellAmountText;
                _spellItem.Initialize();
            }

            if (SpellIcon != null)
            {
                // The user's spells must hold an entry for this spell, because its level is read
                // from there to choose the icon.
                SpellIcon.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithId(spellType, _pouSmash.UserData.UserSpells[spellType].level);
                SpellIcon.enabled = true;
            }

            UpdateSpellAmount();
            FireDropSpellCompleted(true, spellType);
        }

        public void RemoveActiveSpell()
        {
            // The label is released only if the item still uses this slot's text, so a label that
            // another slot has taken since is left alone.
            if (_spellItem != null && _spellItem.AmountLabel == SpellAmountText)
            {
                _spellItem.AmountLabel = null;
            }

            _spellItem = null;
            PlayerSpellType = PlayerSpellTypes.None;

            if (SpellIcon != null)
            {
                SpellIcon.enabled = false;
            }

            if (SpellAmountText != null)
            {
                SpellAmountText.text = string.Empty;
            }
        }

        public void SetSpellUseStatus(bool isUsable)
        {
            _isSpellUsable = isUsable;

            if (SpellButton != null)
            {
                SpellButton.interactable = isUsable;
            }
        }

        public void UpdateSpellAmount()
        {
            if (PlayerSpellType == PlayerSpellTypes.None || SpellAmountText == null)
            {
                return;
            }

            int amount;
            // A missing entry leaves amount at 0, so the slot shows "0".
            _pouSmash.GamePanelView.SpellAmountDict.TryGetValue(PlayerSpellType, out amount);
            SpellAmountText.text = amount.ToString();
        }

        /// <summary>
        /// The slot's button: casts its spell during play.
        /// </summary>
        public void OnSpellSlotClick()
        {
            if (!_isSpellUsable || _spellItem == null || !_spellItem.CheckSpellAmountIsEnough() || GamePanelView.CurrentGameState != GameStates.InGame || _pouSmash.GamePanelView.IsGamePaused)
            {
                return;
            }

            _spellItem.UseSpell();
            UpdateSpellAmount();
        }

        private void FireDropSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType)
        {
            if (DropSpellCompleted != null)
            {
                DropSpellCompleted(isSuccessful, spellType);
            }
        }
    }
}
