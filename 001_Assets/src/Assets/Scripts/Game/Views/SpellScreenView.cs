/*
 * A popup that lists one SpellItemView per spell in the user's spell data. Opening it builds the
 * rows from a prefab. Closing it destroys them and resets the creation flag, so the next opening
 * rebuilds them. After the next fixed update, the list scrolls to the top. Static events let
 * SpellItemView report when a purchase or upgrade starts and finishes to any listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Raldadex;
using Assets.Scripts.DTOs;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class SpellScreenView : PopupView
    {
        public ScrollRect ScrollRectSpell;

        public GameObject SpellItemViewPrefab;
        public RectTransform SpellItemsContainer;

        public List<SpellItemView> SpellItemViewList;

        /// <summary>
        /// Prevents rows from being created again before the popup closes; OnClosed resets it.
        /// </summary>
        private bool _isObjectsCreated;
        
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            InitSpellScreen();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            DestroySpellItems();
            _isObjectsCreated = false;
        }

        private void InitSpellScreen()
        {
            SpellItemViewList = new List<SpellItemView>();

            if (_isObjectsCreated == false)
            {
                // Walks the entries in reverse, so the last dictionary entry is instantiated first
                // and becomes the container's first child.
                for (var i = _pouSmash.UserData.UserSpells.Count - 1; i >= 0; i--)
                {
                    KeyValuePair<PlayerSpellTypes, UserSpell> userSpellPair = _pouSmash.UserData.UserSpells.ElementAt(i);
                    GameObject spellItemView = Instantiate(SpellItemViewPrefab, SpellItemsContainer);
                    // Resets position and scale after parenting so each row sits at the
                    // container's origin at unit scale.
                    spellItemView.transform.localPosition = Vector3.zero;
                    spellItemView.transform.localScale = Vector3.one;

                    var spellItem = spellItemView.GetComponent<SpellItemView>();
                    
                    spellItem.InitSpellItem(userSpellPair.Key);
                    SpellItemViewList.Add(spellItem);
                }
            }

            _isObjectsCreated = true;
    
            // Deferred until after the next fixed update, once the new rows are in the container;
            // a value of 1 is the top of a vertical ScrollRect.
            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                ScrollRectSpell.verticalNormalizedPosition = 1;
            });
        }
        
        private void DestroySpellItems()
        {
            for (var i = 0; i < SpellItemViewList.Count; i++)
            {
                // Skips entries that have already been destroyed.
                if (SpellItemViewList[i] != null)
                {
                    Destroy( SpellItemViewList[i].gameObject);
                }
            }
        }
        
        public void SetScrollRectStatus(bool isEnabled)
        {
            ScrollRectSpell.enabled = isEnabled;
        }

        private bool CheckTutorialRequirements(PlayerSpellTypes playerSpellType)
        {
            // True only for PouPou while the tutorial has not yet reached the PouPouStart step.
            return playerSpellType == PlayerSpellTypes.PouPou && _pouSmash.TutorialManager.CurrentTutorialStep < TutorialSteps.PouPouStart;
        }
        
        /// <summary>
        /// Raised by SpellItemView when an add click happens, before the outcome is known.
        /// </summary>
        public static event Action<PlayerSpellTypes> PurchaseSpellStarted;
        
        public static void FirePurchaseSpellStarted(PlayerSpellTypes playerSpellType)
        {
            // The null check makes raising the event with no subscribers do nothing.
            if (PurchaseSpellStarted != null)
            {
                PurchaseSpellStarted(playerSpellType);
            }
        }
        
        /// <summary>
        /// Carries success, spell type and the number of copies requested.
        /// </summary>
        public static event Action<bool, PlayerSpellTypes, int> PurchaseSpellCompleted;
        
        public static void FirePurchaseSpellCompleted(bool isSuccessful, PlayerSpellTypes playerSpellType, int amount)
        {
            if (PurchaseSpellCompleted != null)
            {
                PurchaseSpellCompleted(isSuccessful, playerSpellType, amount);
            }
        }
        
        /// <summary>
        /// Carries the spell type and the target level, which is the current level plus one.
        /// </summary>
        public static event Action<PlayerSpellTypes, int> UpgradeSpellStarted;
        
        public static void FireUpgradeSpellStarted(PlayerSpellTypes playerSpellType, int upgradeLevel)
        {
            if (UpgradeSpellStarted != null)
            {
                UpgradeSpellStarted(playerSpellType, upgradeLevel);
            }
        }
        
        /// <summary>
        /// Carries success, spell type and the spell's level after the request finished.
        /// </summary>
        public static event Action<bool, PlayerSpellTypes, int> UpgradeSpellCompleted;
        
        public static void FireUpgradeSpellCompleted(bool isSuccessful, PlayerSpellTypes playerSpellType, int upgradeLevel)
        {
            if (UpgradeSpellCompleted != null)
            {
                UpgradeSpellCompleted(isSuccessful, playerSpellType, upgradeLevel);
            }
        }
    }
}
