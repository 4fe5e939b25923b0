/*
 * Drives one spell button in the game panel. InitiliazeSpellSlot fills the icon, amount and lock
 * state from PouSmash data and the tutorial rules. The add button opens a buy popup and listens to
 * SpellScreenView's static purchase and upgrade events until that popup closes. A successful
 * purchase or upgrade for this slot's spell refreshes the slot and is passed on through this
 * class's own static events. The drag events are raised from outside through FireDragSpellStarted
 * and FireDragSpellCompleted. _buttonTransaction links the click, the popup and the handlers, so a
 * second click is ignored while a popup flow is running.
 */
using System;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Level;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Spells
{
    public class SpellSlotItem : MonoBehaviour
    {
        public Image SpellIcon;
        public Text SpellAmountText;

        public GameObject SpellUpgradableObject,
                          SpellAmountObjects,
                          AddSpellObjects;

        public Image SpellSlotBackground;
        public GameObject LockedGameObject;
        public PlayerSpellTypes SpellType;

        /// <summary>
        /// Set by OnAddSpellButtonClick and cleared by PopupOnClosed or by a matching purchase;
        /// while it is true, further add clicks return at once.
        /// </summary>
        bool _buttonTransaction;

        /// <summary>
        /// These events are static, so one handler hears every slot and must filter by the
        /// PlayerSpellTypes argument.
        /// </summary>
        public static event Action<PlayerSpellTypes> DragSpellStarted;
        public static event Action<PlayerSpellTypes> DragSpellCompleted;
        public static event Action<PlayerSpellTypes> SpellAdditionCompleted;
        public static event Action<PlayerSpellTypes, int> SpellUpgradeCompleted;

        PouSmash _pouSmash
        {
            get {return PouSmash.Instance;}
        }

        public void InitiliazeSpellSlot(PlayerSpellTypes spellType)
        {
            SpellType = spellType;
            // During the Stampede tutorial window the slot shows 0 whatever SpellAmountDict holds,
            // so the button, raycast target and amount badge below are all turned off.
            int spellAmount = CheckTutorialRequirements(spellType) ? 0 : _pouSmash.GamePanelView.SpellAmountDict[spellType];
            SpellAmountText.text = spellAmount.ToString();
            SpellIcon.enabled = true;
            SpellSlotBackground.enabled = false;
            SpellIcon.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithId(SpellType, 0);
            GetComponentInChildren<Button>().enabled = spellAmount > 0;
            SpellIcon.raycastTarget = spellAmount > 0;
            // The add button appears only after the FirstThrowCompleted step, and never during
            // that tutorial window.
            AddSpellObjects.SetActive(_pouSmash.TutorialManager.CurrentTutorialStep > TutorialSteps.FirstThrowCompleted && !CheckTutorialRequirements(spellType));
            SpellAmountObjects.SetActive(spellAmount > 0);
            SpellIcon.color = spellAmount > 0 ? _pouSmash.GeneralSpriteHandler.NormalColor : _pouSmash.GeneralSpriteHandler.DisabledColor;

            // && binds tighter than ||, so the slot is locked when a new-spell flag exists and is
            // true, or when the level 7 tutorial unlock applies; a flag stored as false never
            // locks it on its own.
            bool isLocked = _pouSmash.UserData.UserProgress.HasNewSpellOpenedKeyExist(SpellType) && _pouSmash.UserData.UserProgress.GetNewSpellOpened(SpellType) || CheckTutorialSpellUnlockRequirements(SpellType);
            if (isLocked)
            {
                // Clearing the flag first keeps the next initialisation from replaying the unlock
                // animation because of that flag.
                _pouSmash.UserData.UserProgress.SetNewSpellOpened(SpellType, false);
                LockedGameObject.GetComponent<LockBehaviour>().OpenLock(() =>
                {
                    LockedGameObject.SetActive(false);
                }, 0.5f,0.5f, 0.5f, 1.5f, true);
            }
            else
            {
                LockedGameObject.SetActive(false);
            }
        }

        public void OnAddSpellButtonClick()
        {
            if (_buttonTransaction)
                return;

            // All three subscriptions are undone together in PopupOnClosed, so each accepted click
            // is paired with one close of the buy popup.
            Nav.Popup.Closed += PopupOnClosed;
            _buttonTransaction = true;
            SpellScreenView.PurchaseSpellCompleted += SpellScreenViewOnPurchaseSpellCompleted;
            SpellScreenView.UpgradeSpellCompleted += SpellScreenViewOnUpgradeSpellCompleted;
            Nav.Popup.Open(new BuySpellInfoPopupParams(SpellType), animate: true);
        }

        private void PopupOnClosed(ContentType contentType)
        {
            // Closing any other popup must not end this transaction.
            if (contentType != ContentType.BuySpellInfoPopup)
                return;
            Nav.Popup.Closed -= PopupOnClosed;
            SpellScreenView.PurchaseSpellCompleted -= SpellScreenViewOnPurchaseSpellCompleted;
            SpellScreenView.UpgradeSpellCompleted -= SpellScreenViewOnUpgradeSpellCompleted;
            _buttonTransaction = false;
        }

        void SpellScreenViewOnPurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int amount)
        {
            // Every slot that opened the popup hears every purchase, so each one keeps only events
            // for its own spell type.
            if (!isSuccessful || SpellType != spellType)
                return;
            SpellScreenView.PurchaseSpellCompleted -= SpellScreenViewOnPurchaseSpellCompleted;
            SpellAmountObjects.SetActive(true);
            SpellIcon.raycastTarget = true;
            SpellIcon.color = _pouSmash.GeneralSpriteHandler.NormalColor;
            // The text comes from SpellAmountDict, not from the event's amount, so it is only
            // correct if the dictionary was updated before this event fired.
            SpellAmountText.text = _pouSmash.GamePanelView.SpellAmountDict[SpellType].ToString();
            _buttonTransaction = false;
            FireSpellAdditionCompleted();
        }

        void SpellScreenViewOnUpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes spellType, int spellLevel)
        {
            if (!isSuccessful || SpellType != spellType)
                return;

            // Unlike the purchase path, this handler leaves _buttonTransaction set until the popup
            // closes.
            SpellScreenView.UpgradeSpellCompleted -= SpellScreenViewOnUpgradeSpellCompleted;

            // The sprite is looked up by spell type and the new level, while InitiliazeSpellSlot
            // always asks for level 0.
            if (SpellIcon != null)
                SpellIcon.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithId(SpellType, spellLevel);
            if (SpellIcon == null)
            {
                Debug.LogError("SPELL ICON IS NULL");
            }
            FireSpellUpgradeCompleted(SpellType, spellLevel);
        }

        bool CheckTutorialRequirements(PlayerSpellTypes playerSpellType)
        {
            // Example: a Campaign game, Stampede, a step at or before UpgradeButtonAnimation and
            // level 6 gives true; level 7 gives false, and CheckTutorialSpellUnlockRequirements
            // takes over there.
            return GamePanelView.CurrentGameType == GameTypes.Campaign && playerSpellType == PlayerSpellTypes.Stampede && _pouSmash.TutorialManager.CurrentTutorialStep <= TutorialSteps.UpgradeButtonAnimation && _pouSmash.LevelController.CurrentLevel.id < 7;
        }

        bool CheckTutorialSpellUnlockRequirements(PlayerSpellTypes playerSpellType)
        {
            // True only at exactly step UpgradeButtonAnimation on level 7, the one case that plays
            // the lock-open animation without a stored flag.
            return GamePanelView.CurrentGameType == GameTypes.Campaign && playerSpellType == PlayerSpellTypes.Stampede && _pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.UpgradeButtonAnimation &&
                _pouSmash.LevelController.CurrentLevel.id == 7;
        }

        public void FireDragSpellStarted()
        {
            // The null check skips the raise when no handler is attached; the other Fire methods
            // follow the same pattern.
            if (DragSpellStarted != null)
                DragSpellStarted(SpellType);
        }

        public void FireDragSpellCompleted()
        {
            if (DragSpellCompleted != null)
                DragSpellCompleted(SpellType);
        }

        public void FireSpellAdditionCompleted()
        {
            if (SpellAdditionCompleted != null)
                SpellAdditionCompleted(SpellType);
        }

        public void FireSpellUpgradeCompleted(PlayerSpellTypes spellType, int spellLevel)
        {
            if (SpellUpgradeCompleted != null)
                SpellUpgradeCompleted(spellType, spellLevel);
        }
    }
}
