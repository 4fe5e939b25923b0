/*
 * Upgrade button for either a spell or a skill, chosen by UpgradeType. A click sends the matching
 * upgrade request. The callback parses an UpgradeDTO with LitJson, copies the server's currency
 * and level into UserData and deducts chi energy locally. The spell path also shows a localized
 * confirm popup.
 */
using Assets.Scripts.DTOs;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;
using Facebook.Unity;
using I2.Loc;
using LitJson;
using Assets.Scripts.Helpers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Spells
{
    public class UpgradeSkillSpellItem : SpellItem
    {
        /// <summary>
        /// This hides the SpellType member of SpellItem; the spell callback below reads
        /// base.SpellType, not this property.
        /// </summary>
        public PlayerSpellTypes SpellType { get; set; }
        public PlayerSkillTypes SkillType { get; set; }

        public UpgradeType UpgradeType;

        PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        public Image SkillSpellImage;

        public void OnSkillSpellItemClick()
        {
            // Any UpgradeType other than Spell or Skill makes the click do nothing.
            if (UpgradeType == UpgradeType.Spell)
            {
                SendUpgradeSpellRequest(OnUpgradeSpellRequestFinished);
            }
            else if (UpgradeType == UpgradeType.Skill)
            {
                LogicRequestHelper.UpgradeSkill((int)SkillType, OnUpgradeSkillRequestFinished);
            }
        }

        void OnUpgradeSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // Status 0 returns without logging and without changing any state.
            if (response.StatusCode == 0)
                return;

            if (response.StatusCode == 200)
            {
                Debug.LogError("OnUpgradeSpellRequestFinished SUCCESSFUL!!!");

                JsonReader reader = new JsonReader(response.DataAsText);
                UpgradeDTO upgradeDto = JsonMapper.ToObject<UpgradeDTO>(reader);
                var currentSpellLevel = _pouSmash.UserData.UserSpells[base.SpellType].level;
                _pouSmash.UserData.UserCurrency = upgradeDto.userCurrency;
                // The level was read before being overwritten, and the cost comes from the next
                // level's stats: level 2 charges SpellStats[3].upgradeCost. The byte cast wraps,
                // so a stored level of 255 would index key 0.
                _pouSmash.ChiEnergyController.DecreaseChiEnergy(_pouSmash.Spells[base.SpellType].SpellStats[(byte)(currentSpellLevel + 1)].upgradeCost, false);
                _pouSmash.UserData.UserSpells[base.SpellType].level = (byte) upgradeDto.level;
                Nav.Popup.OpenPopup((
                        new ConfirmPopupParams(
                            string.Format(ScriptLocalization.Common_SpellUpgrade_Desc,
                                _pouSmash.Spells[base.SpellType].SpellName, upgradeDto.level), ScriptLocalization.Common_Close)));
            }
            else
            {
                Debug.LogError("OnUpgradeSpellRequestFinished FAILED !!!!! : " + response.DataAsText);
            }
        }
        
        void OnUpgradeSkillRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 0)
                return;

            if (response.StatusCode == 200)
            {
                Debug.LogError("OnUpgradeSkillRequestFinished SUCCESSFUL!!!");

                JsonReader reader = new JsonReader(response.DataAsText);
                UpgradeDTO upgradeDto = JsonMapper.ToObject<UpgradeDTO>(reader);
                var currentSkillLevel = _pouSmash.UserData.UserSkills[SkillType].level;
                _pouSmash.UserData.UserCurrency = upgradeDto.userCurrency;
                // Skills charge SkillStats at the current, pre-upgrade level: level 2 charges
                // SkillStats[2].cost, not the next level's cost as spells do.
                _pouSmash.ChiEnergyController.DecreaseChiEnergy(_pouSmash.Skills[SkillType].SkillStats[(byte) currentSkillLevel].cost, false);
                // The level is taken from the server response, not incremented locally.
                _pouSmash.UserData.UserSkills[SkillType].level = (byte) upgradeDto.level;
            }
            else
            {
                Debug.LogError("OnUpgradeSkillRequestFinished FAILED !!!!!");
            }
        }
    }
}
