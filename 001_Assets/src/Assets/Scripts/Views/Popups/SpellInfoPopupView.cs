/*
 * Shows details for one spell at the level given in the navigation params: icons for the current
 * and next level, a localized name and description, and the chi cost of the next level. Open
 * copies the params into fields and then calls InitSpellInfo, which reads them. Localization keys
 * are built from the spell type name and level, and costs come from the spell's SpellStats keyed
 * by level.
 */
using System;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Assets.Scripts.Views.Popups
{
    public class SpellInfoPopupView : PopupView
    {
        #region public variables
        public Image SpellInfoImage;
        public Image SpellCurrentImage;
        public Image SpellImageAfterUpgrade;
        public Text SpellTitle;
        public Text SpellInfoText;
        public Text UpgradeChiAmount;
        #endregion public variables

        #region private variables
        private PlayerSpellTypes _selectedSpellType;
        /// <summary>
        /// Used as the key into SpellStats and in the localization keys; the next level's cost is
        /// read at this value plus one.
        /// </summary>
        private int _spellCurrentLevel;
        /// <summary>
        /// Only logged here; no display depends on it.
        /// </summary>
        private int _spellMaxLevel;
        #endregion private variables

        #region PopupView overrides
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            SpellInfoPopupParams spellInfoParams = (SpellInfoPopupParams)navParams;

            _selectedSpellType = spellInfoParams.SpellType;
            _spellCurrentLevel = spellInfoParams.SpellCurrentLevel;
            _spellMaxLevel = spellInfoParams.SpellMaxLevel;

            // Must run after the fields above are set, since InitSpellInfo reads only them.
            InitSpellInfo();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
        }
        #endregion PopupView overrides

        #region public methods
        public void InitSpellInfo()
        {
            Debug.LogError("max level :: " + _spellMaxLevel);
            // This icon always uses the fixed level argument 3, whatever the current level.
            SpellInfoImage.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithSpriteName(_selectedSpellType, 3, false);
            SpellCurrentImage.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithId(_selectedSpellType, _spellCurrentLevel);
            SpellImageAfterUpgrade.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithId(_selectedSpellType, _spellCurrentLevel + 1);
            // The enum formats as its name, so Heal at level 2 gives the key
            // "Game_Spell_Name_Heal_2".
            SpellTitle.text = LocalizationManager.GetTranslation(string.Format("Game_Spell_Name_{0}_{1}", _selectedSpellType, _spellCurrentLevel));
            if (_selectedSpellType == PlayerSpellTypes.Heal)
            {
                // The Heal description holds a format placeholder filled with the current level's
                // effectModifier1; other spell texts are used unformatted.
                SpellInfoText.text = string.Format(
                LocalizationManager.GetTranslation(string.Format("Game_Spell_Desc_{0}_{1}", _selectedSpellType, _spellCurrentLevel)),
                _pouSmash.Spells[_selectedSpellType].SpellStats[(byte)_spellCurrentLevel].effectModifier1);
            }
            else 
            {
                SpellInfoText.text = LocalizationManager.GetTranslation(string.Format("Game_Spell_Desc_{0}_{1}", _selectedSpellType, _spellCurrentLevel));
            }
            
            // SpellStats must contain a level+1 entry; the dictionary lookup fails at the max
            // level.
            UpgradeChiAmount.text = _pouSmash.Spells[_selectedSpellType].SpellStats[Convert.ToByte(_spellCurrentLevel + 1)].upgradeCost.ToString();
        }
        #endregion public methods
    }
}
