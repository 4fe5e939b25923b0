/*
 * Drives one row of a skill upgrade list, the row for a fixed SkillLevel of one skill.
 * InitUpgradeItem fills the row's chi cost, cooldown icon and text from the skill stats and
 * decides whether the row's upgrade button shows as enabled. A click checks that the cost is
 * affordable, raises SkillUpgradeStarted and sends the upgrade request. On a 200 response the
 * handler updates the local currency and skill level, deducts chi energy, opens a confirmation
 * popup and raises SkillUpgradeCompleted.
 */
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Utils;
using I2.Loc;
using LitJson;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.DTOs;

namespace Assets.Scripts.Game.Skills
{
    public class SkillUpgradeItem : MonoBehaviour
    {
        /// <summary>
        /// Set per row; it selects this row's cost, its cooldown icon and text, and its animation
        /// state name.
        /// </summary>
        public int SkillLevel;
        public Text ChiAmountText;
        public Image SkillUpgradeImage;
        public Image SkillCoolDownImage;
        public Text SkillCoolDownText;
        public GameObject UpgradeButtonEnabled;
        public GameObject UpgradeButtonDisabled;
        public UnityEngine.Animator ChiAnimator;

        private PlayerSkillTypes _skillType;
        private int currentLevel;
        /// <summary>
        /// Static events, so subscribers hear the upgrades of every row. The started event carries
        /// the level being upgraded to.
        /// </summary>
        public static event Action<PlayerSkillTypes, int> SkillUpgradeStarted;
        public static event Action<bool, PlayerSkillTypes, int> SkillUpgradeCompleted;

        private PouSmash _pouSmash => PouSmash.Instance;

        private int _upgradeCost;


        /// <summary>
        /// Must run before a click, because it sets the _skillType and _upgradeCost that
        /// OnUpgradeButtonClick uses.
        /// </summary>
        public void InitUpgradeItem(PlayerSkillTypes skillType)
        {
            currentLevel = _pouSmash.UserData.UserSkills[skillType].level;
            _skillType = skillType;
            _upgradeCost = _pouSmash.Skills[skillType].SkillStats[(byte)SkillLevel].cost;
            ChiAmountText.text = "x" + _upgradeCost.ConvertToDottedNumber();

            SkillCoolDownImage.sprite = PouSmash.Instance.GeneralSpriteHandler.GetSkillCoolDownIconWithId(_skillType, SkillLevel);
            // The shown cooldown falls by 10 per level from 50: level 1 shows 50 and level 3 shows
            // 30.
            SkillCoolDownText.text = (50 - (SkillLevel - 1) * 10).ToString();
            if (ChiAnimator != null)
            {
                // The state name pads with a single 0, so level 2 plays ChiLevel02Animation.
                ChiAnimator.Play(string.Format("ChiLevel0{0}Animation", SkillLevel));
            }

            ArrangeSkillItemsUI(currentLevel);
        }

        public void OnUpgradeButtonClick()
        {
            if (_pouSmash.UserData.CheckCostIsAffordable(_upgradeCost))
            {
                // Fires before the request is sent, with the user's current level plus one.
                FireSkillUpgradeStarted(_skillType, _pouSmash.UserData.UserSkills[_skillType].level + 1);
                LogicRequestHelper.UpgradeSkill(
                    (int) _skillType,
                    UpgradeSkillResponse
                );
            }
            else
            {
                Nav.Popup.Open(ContentType.InsufficientFundsPopup);
            }
        }

        private void UpgradeSkillResponse(HTTPRequest originalRequest, HTTPResponse response)
        {
            // Any other status, or no response, only logs. In that case SkillUpgradeCompleted is
            // not raised, so listeners of the started event get no completion.
            if (response != null && response.StatusCode == 200)
            {
                string jsonString = response.DataAsText;
                JsonReader reader = new JsonReader(jsonString);
                SkillUpgradeResponseDTO _responseDTO = JsonMapper.ToObject<SkillUpgradeResponseDTO>(reader);
                PouSmash.Instance.UserData.UserCurrency = _responseDTO.userCurrency;
                // The level rises by one locally; the response's level field is not read.
                _pouSmash.UserData.UserSkills[_skillType].level++;
                currentLevel = _pouSmash.UserData.UserSkills[_skillType].level;
                ArrangeSkillItemsUI(currentLevel);
                // The chi cost is taken from the new level's stats. For a row one above the old
                // level, that equals this row's _upgradeCost.
                PouSmash.Instance.ChiEnergyController.DecreaseChiEnergy(PouSmash.Instance.Skills[_skillType].SkillStats[(byte)currentLevel].cost, false);
                PouSmash.Instance.ChiEnergyController.UpdateChiEnergyText();

                Nav.Popup.OpenPopup(new ConfirmPopupParams(String.Format(ScriptLocalization.Common_SkillUpgrade_Desc, _pouSmash.Skills[_skillType].SkillName, currentLevel), ScriptLocalization.Common_Close));
                // isSuccessful is always true here, since this branch runs only on status 200.
                FireSkillUpgradeCompleted(response.StatusCode == 200, _skillType, _pouSmash.UserData.UserSkills[_skillType].level);
            }
            else
            {
                Debug.LogError("UpgradeSkillResponse ==> " + (response == null ? "no response" : response.DataAsText));
            }
        }

        /// <summary>
        /// Example with currentLevel 2: row 3 is enabled, while rows 2 and 4 are disabled. At
        /// MAX_SKILL_LEVEL every row is disabled.
        /// </summary>
        public void ArrangeSkillItemsUI(int currentLevel)
        {
            if (SkillLevel - currentLevel > 1 || SkillLevel == currentLevel || currentLevel == TempConstants.MAX_SKILL_LEVEL)
            {
                UpgradeButtonEnabled.SetActive(false);
                UpgradeButtonDisabled.SetActive(true);
            }
            else
            {
                UpgradeButtonDisabled.SetActive(false);
                UpgradeButtonEnabled.SetActive(true);
            }
        }

        private void FireSkillUpgradeStarted(PlayerSkillTypes skillType, int upgradeLevel)
        {
            SkillUpgradeStarted?.Invoke(skillType, upgradeLevel);
        }

        private void FireSkillUpgradeCompleted(bool isSuccessful, PlayerSkillTypes skillType, int upgradeLevel)
        {
            SkillUpgradeCompleted?.Invoke(isSuccessful, skillType, upgradeLevel);
        }
    }
}

/// <summary>
/// LitJson maps JSON keys onto these property names, so the names must match the response. The
/// handler above reads only userCurrency.
/// </summary>
public class SkillUpgradeResponseDTO
{
    public UserCurrency userCurrency { get; set; }
    public int level { get; set; }
}
