/*
 * Fills a popup with one buy item per entry in the game's spell collection and removes those items
 * when the popup closes. Open spawns each item under the container through the pool manager and
 * sets its spell type and icon. OnClosed destroys the items recorded during that open.
 */
using System.Collections.Generic;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    public class AddSpellPopupView : PopupView
    {
        /// <summary>
        /// Prefab to instantiate
        /// </summary>
        public GameObject BuySpellItemPrefab;

        /// <summary>
        /// Container for instantiated items
        /// </summary>
        public RectTransform SpellItemsContainer;

        /// <summary>
        /// Instantiated item list, will release on close.
        /// </summary>
        private List<GameObject> _spellItemList;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            // A fresh list on each open means close only touches the items spawned by the latest
            // open.
            _spellItemList = new List<GameObject>();
            foreach (var spell in PouSmash.Instance.Spells)
            {
                // instantiate from prefab
                var itemGo = ObjectPoolManager.Spawn(BuySpellItemPrefab, SpellItemsContainer, Vector3.zero);
                itemGo.transform.localScale = Vector3.one;
                _spellItemList.Add(itemGo);

                /// Init data
                var buySpellItem = itemGo.GetComponent<BuySpellItem>();
                buySpellItem.SpellType = spell.Key;
                // The icon is looked up by the spell key with index 0.
                buySpellItem.SpellIcon.sprite = PouSmash.Instance.GeneralSpriteHandler.GetSpellIconWithId(spell.Key, 0);
            }
        }

        protected override void OnClosed()
        {
            base.OnClosed();

            // Runs after the base close handling; every item spawned in Open is destroyed here.
            for (int i = 0; i < _spellItemList.Count; i++)
            {
                Destroy(_spellItemList[i]);
            }
        }
    }
}
