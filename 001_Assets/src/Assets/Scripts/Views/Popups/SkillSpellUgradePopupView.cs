/*
 * Builds a scrollable list of upgrade entries, one per spell and one per skill the user owns, each
 * spawned from a shared prefab into a container. Each entry is told whether it stands for a spell
 * or a skill and gets the matching icon. Spell entries at or beyond the last stats entry have
 * their button disabled. The spawned objects are kept in a list so OnClosed can destroy all of
 * them.
 */
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    public class SkillSpellUgradePopupView : PopupView
    {
        #region public variables
        public GameObject SpellItemPrefab;
        public RectTransform SpellItemsContainer;
        #endregion public variables

        #region private variables
        /// <summary>
        /// Recreated on each Open and emptied of live objects in OnClosed.
        /// </summary>
        private List<GameObject> _spellItemList;
        #endregion private variables

        #region PopupView overrides
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            _spellItemList = new List<GameObject>();

            foreach (System.Collections.Generic.KeyValuePair<PlayerSpellTypes, DTOs.UserSpell> keyValue in PouSmash.Instance.UserData.UserSpells)
            {
                // A spell is maxed when its level reaches the number of stat entries, e.g. level 3
                // with 3 SpellStats entries disables the button.
                bool isMax = keyValue.Value.level >= PouSmash.Instance.Spells[keyValue.Key].SpellStats.Count;
                GameObject spellItem = ObjectPoolManager.Spawn(SpellItemPrefab, SpellItemsContainer, Vector3.zero);
                // Reset to one so the container's scaling does not leave the spawned item at
                // another scale.
                spellItem.transform.localScale = Vector3.one;
                spellItem.GetComponent<UnityEngine.UI.Button>().interactable = !isMax;
                _spellItemList.Add(spellItem);

                UpgradeSkillSpellItem upgradeItem = spellItem.GetComponent<UpgradeSkillSpellItem>();
                upgradeItem.UpgradeType = UpgradeType.Spell;
                upgradeItem.SpellType = keyValue.Key;
                upgradeItem.SkillSpellImage.sprite = PouSmash.Instance.GeneralSpriteHandler.GetSpellIconWithId(keyValue.Key, 0);
            }

            // Skill entries have no max check, so their button keeps the prefab's interactable
            // state.
            foreach (System.Collections.Generic.KeyValuePair<PlayerSkillTypes, UserSkill> keyValue in PouSmash.Instance.UserData.UserSkills)
            {
                GameObject spellItem = ObjectPoolManager.Spawn(SpellItemPrefab, SpellItemsContainer, Vector3.zero);
                spellItem.transform.localScale = Vector3.one;
                _spellItemList.Add(spellItem);

                UpgradeSkillSpellItem upgradeItem = spellItem.GetComponent<UpgradeSkillSpellItem>();
                upgradeItem.UpgradeType = UpgradeType.Skill;
                upgradeItem.SkillType = keyValue.Key;
                upgradeItem.SkillSpellImage.sprite = PouSmash.Instance.GeneralSpriteHandler.GetSkillIconWithId(keyValue.Key);
            }

        }

        protected override void Close()
        {
            base.Close();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Debug.LogError("skill spell destroy");
            for (int i = 0; i < _spellItemList.Count; i++)
            {
                // Destroying every entry on close means the next Open never stacks new items on
                // old ones.
                Destroy(_spellItemList[i]);
            }
        }

        #endregion PopupView overrides
    }
}
