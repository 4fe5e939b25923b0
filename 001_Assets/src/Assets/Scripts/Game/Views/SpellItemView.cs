/*
 * A spell row that shows one owned spell's icon, level, purchase and upgrade costs, and lets the
 * player buy copies or upgrade it through server requests. InitSpellItem reads the level from user
 * data and the level count from the spell definitions, then fills in the values and colours the
 * row as active, or dims it. Add and upgrade clicks are guarded by flags. They either send a
 * request or open the shop, and the shop's Closed event clears the flags. The response handlers
 * update currency, chi energy and the spell amount or level, refresh the row, and raise
 * SpellScreenView's static events.
 */
using System;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.SpellsData;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Game.Views
{
    public class SpellItemView : SpellItem
    {
        public Image SpellImage;
        public Image UpgradeBarImage;
        public Image ChiImage;
        public Image StarImage;
        public Image AddSpellBackgroundImage;
        public Image UpgradeIcon;
        public Image ChiBottleIcon;
        public Image UpgradeBarBackground;
        public Image UpgradeBarSliderImage;
        public Image UpgradeButtonBackground;

        public Text SpellUpgradeText;
        public Text ChiAmountToAddText;
        public Text SpellNameText;
        public Text SpellDescriptionText;
        public Text SelectedSpellAmountText;
        public Text SpellLevelText;
        public Text UpgradeButtonText;

        public Button AddButton;
        public Button UpgradeButton;

        public Slider UpgradeSlider;

        public Animator ChiIconAnimator;

        public GameObject ForFourTimesCentikGameObject;
        public GameObject ForThreeTimesCentikGameObject;

        public Color ActiveColor;
        public Color DisabledColor;
        public Color ActiveTextColor;
        public Color DisableTextColor;
        
        /// <summary>
        /// Number of copies bought in one purchase. It stays at 1 or more and is reset to 1 by
        /// SetSpellFeatures.
        /// </summary>
        private int _selectedSpellAmount = 1;
        /// <summary>
        /// Blocks repeated add clicks. It is cleared by OnAddSpellRequestFinished or PopupOnClosed.
        /// </summary>
        private bool _isAddingSpellProcessContinue;
        /// <summary>
        /// Blocks repeated upgrade clicks. It is cleared by OnUpgradeSpellRequestFinished or
        /// PopupOnClosed.
        /// </summary>
        private bool _isUpgradingSpellProcessContinue;

        public void InitSpellItem(PlayerSpellTypes spellType)
        {
            SpellType = spellType;
            CurrentSpellLevel = _pouSmash.UserData.UserSpells[SpellType].level;
            MaxLevelOfSpell = Convert.ToByte(_pouSmash.Spells[SpellType].SpellStats.Count);
            // One level above the current one; SetSpellLevelText later clamps it to
            // MaxLevelOfSpell, so level 3 of 3 gives 4 and then 3.
            NextLevel = Convert.ToByte(CurrentSpellLevel + 1);

            if (CheckSpellIsAvailable())
            {
                SetSpellFeatures();
                ArrageSpellItemUiElements(true);
            }
            else
            {
                ArrageSpellItemUiElements(false);
            }
        }

        public void OnAddSpellButtonClick()
        {
            if (_isAddingSpellProcessContinue)
            {
                return;
            }

            _isAddingSpellProcessContinue = true;
            
            // When the price is not affordable, the shop opens instead, and PopupOnClosed is
            // subscribed so the guard clears once the shop closes.
            if (CheckSpellPriceIsAffordable(_selectedSpellAmount))
            {
                AddButton.interactable = false;
                SendAddSpellRequest(_selectedSpellAmount, OnAddSpellRequestFinished);
            }
            else
            {
                Nav.Popup.Closed += PopupOnClosed;
                Nav.Popup.Open(ContentType.Shop);
            }
            
            // Raised in both branches, even when the shop opened instead of a request being sent.
            SpellScreenView.FirePurchaseSpellStarted(SpellType);
        }
        
        public void OnUpgradeSpellButtonClick()
        {
            if (_isUpgradingSpellProcessContinue)
            {
                return;
            }

            _isUpgradingSpellProcessContinue = true;
            
            // During the SpellUpgrade tutorial step, the request is sent whatever the price.
            if (CheckSpellUpgradePriceIsAffordable() || _pouSmash.TutorialManager.CurrentTutorialStep == TutorialSteps.SpellUpgrade)
            {
                UpgradeButton.interactable = false;
                SendUpgradeSpellRequest(OnUpgradeSpellRequestFinished);
            }
            else
            {
                Nav.Popup.Closed += PopupOnClosed;
                Nav.Popup.Open(ContentType.Shop);
            }
            
            SpellScreenView.FireUpgradeSpellStarted(SpellType, CurrentSpellLevel + 1);
        }

        private void PopupOnClosed(ContentType contentType)
        {
            // Unsubscribes itself so the handler runs once per shop opening.
            Nav.Popup.Closed -= PopupOnClosed;
            
            _isAddingSpellProcessContinue = false;
            _isUpgradingSpellProcessContinue = false;
        }

        public void OnInfoButtonClick()
        {
            Nav.Popup.OpenPopup(new SpellInfoPopupParams(SpellType, CurrentSpellLevel, MaxLevelOfSpell));
        }   
        
        private void SetSpellImage()
        {
            SpellImage.sprite = _pouSmash.GeneralSpriteHandler.GetSpellIconWithSpriteName(SpellType, CurrentSpellLevel, false);
        }

        private void SetSpellAmount()
        {
            SetSpellAmountLabel();
        }

        private void SetSpellLevelText()
        {
            SpellLevelText.text = CurrentSpellLevel.ToString();
            // Keeps NextLevel within the spell's level count, so the upgrade cost lookup stays in
            // range.
            if (NextLevel > MaxLevelOfSpell)
            {
                NextLevel = MaxLevelOfSpell;
            }

            if (ChiIconAnimator != null)
            {
                // The state name is built from the level; for example, level 2 plays
                // "ChiLevel02Animation".
                ChiIconAnimator.Play(string.Format("ChiLevel0{0}Animation", CurrentSpellLevel));
            }
        }

        private void SetChiAmountToAdd()
        {
            int amount = _pouSmash.Spells[SpellType].SpellStats[CurrentSpellLevel].purchaseCost;
            // Total cost is the per-copy purchase cost at the current level times the selected
            // amount. It is formatted with digit grouping, and then commas become dots; 1500 × 2
            // gives "x3,000" and then "x3.000" where commas group digits.
            ChiAmountToAddText.text = string.Format("x{0:n0}", amount * _selectedSpellAmount);
            ChiAmountToAddText.text = ChiAmountToAddText.text.Replace(',', '.');
        }

        private void SetChiAmountToUpgrade()
        {
            if (NextLevel > MaxLevelOfSpell)
            {
                return;
            }

            // The upgrade price comes from the next level's stats, not the current level's.
            int amount = _pouSmash.Spells[SpellType].SpellStats[NextLevel].upgradeCost;
            SpellUpgradeText.text = string.Format("x{0:n0}", amount);
            SpellUpgradeText.text = SpellUpgradeText.text.Replace(',', '.');
        }

        private void UpdateUpgradeBar(bool isFull = false)
        {
            UpgradeSlider.maxValue = MaxLevelOfSpell;
            // Fill equals the current level, so level 2 of 4 fills half the bar; isFull fills it
            // completely.
            UpgradeSlider.value = isFull == false ? CurrentSpellLevel : MaxLevelOfSpell;
            
            // The upgrade button is active only while the spell is below its max level.
            ArrangeUpgradeButtonUI(CurrentSpellLevel < MaxLevelOfSpell);
        }

        private void SetSpellFeatures()
        {
            _selectedSpellAmount = 1;
            SelectedSpellAmountText.text = _selectedSpellAmount.ToString();

            // Shows the marker object for 4-level or 3-level spells; any other level count shows
            // neither.
            ForFourTimesCentikGameObject.SetActive(MaxLevelOfSpell == 4);
            ForThreeTimesCentikGameObject.SetActive(MaxLevelOfSpell == 3);

            SetSpellImage();
            SetSpellAmount();
            SetSpellLevelText();
            SetChiAmountToAdd();
            SetChiAmountToUpgrade();
            UpdateUpgradeBar();
        }

        private void OnAddSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            AddButton.interactable = true;
            
            // The reader is built before the status check so that the failure branch can also
            // parse the body.
            JsonReader jsonReader = new JsonReader(response == null ? string.Empty : response.DataAsText);

            if (response != null && response.StatusCode == 200)
            {
                SpellPurchaseResponseDTO spellPurchaseResponseDTO = JsonMapper.ToObject<SpellPurchaseResponseDTO>(jsonReader);

                _pouSmash.UserData.UserCurrency = spellPurchaseResponseDTO.userCurrency;
                // Deducts chi locally as the current level's purchase cost times the amount that
                // was just bought.
                _pouSmash.ChiEnergyController.DecreaseChiEnergy(_pouSmash.Spells[SpellType].SpellStats[CurrentSpellLevel].purchaseCost * _selectedSpellAmount, false);
                _pouSmash.ChiEnergyController.UpdateChiEnergyText();
                // The new amount is keyed by the spellId in the response and written to both the
                // game panel and the user data.
                _pouSmash.GamePanelView.SpellAmountDict[(PlayerSpellTypes)(int)spellPurchaseResponseDTO.userSpell.spellId] = spellPurchaseResponseDTO.userSpell.amount;
                _pouSmash.UserData.UserSpells[(PlayerSpellTypes)(int)spellPurchaseResponseDTO.userSpell.spellId].amount = spellPurchaseResponseDTO.userSpell.amount;
                SetSpellAmount();
                
                SpellScreenView.FirePurchaseSpellCompleted(true, SpellType, _selectedSpellAmount);
                Nav.Popup.OpenPopup(new ConfirmPopupParams(ScriptLocalization.Common_SpellPurchase_Desc, ScriptLocalization.Common_Close));
            }
            else
            {
                BaseDTO failedResponse = JsonMapper.ToObject<BaseDTO>(jsonReader);
                // Return code 17 opens the shop; any other failure only raises the completed event
                // with false.
                if (failedResponse != null && failedResponse.ServerReturnCode == 17)
                {
                    Nav.Popup.Open(ContentType.Shop);
                }
                
                SpellScreenView.FirePurchaseSpellCompleted(false, SpellType, _selectedSpellAmount);
            }
            
            // Cleared after either outcome so another purchase can start.
            _isAddingSpellProcessContinue = false;
        }
        
        private void OnUpgradeSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // Re-enabled at once; the InitSpellItem call below may disable it again through
            // ArrangeUpgradeButtonUI when the spell is at max level.
            UpgradeButton.interactable = true;
            
            if (response != null && response.StatusCode == 200)
            {
                JsonReader jsonReader = new JsonReader(response.DataAsText);
                UpgradeDTO upgradeResponseDTO = JsonMapper.ToObject<UpgradeDTO>(jsonReader);
                _pouSmash.UserData.UserCurrency = upgradeResponseDTO.userCurrency;
                // The stored level comes from the response, while CurrentSpellLevel is incremented
                // locally.
                _pouSmash.UserData.UserSpells[SpellType].level = (byte) upgradeResponseDTO.level;
                CurrentSpellLevel++;
                // Deducts the new level's upgradeCost, which is the same figure
                // SetChiAmountToUpgrade showed for NextLevel.
                _pouSmash.ChiEnergyController.DecreaseChiEnergy(_pouSmash.Spells[SpellType].SpellStats[CurrentSpellLevel].upgradeCost, false);
                _pouSmash.ChiEnergyController.UpdateChiEnergyText();
                Nav.Popup.OpenPopup(new ConfirmPopupParams(string.Format(ScriptLocalization.Common_SpellUpgrade_Desc,SpellNameText.text, CurrentSpellLevel),ScriptLocalization.Common_Close));
                // Re-running InitSpellItem recomputes NextLevel, the costs and the bar for the new
                // level.
                InitSpellItem(SpellType);
            }
            else
            {
                Debug.LogError("OnUpgradeSpellRequestFinished FAILED !!!!! : " + (response == null ? "no response" : response.DataAsText));
            }
            
            // On failure, reports the unchanged level; on success, reports the new one.
            SpellScreenView.FireUpgradeSpellCompleted(response != null && response.StatusCode == 200, SpellType, CurrentSpellLevel);
            
            _isUpgradingSpellProcessContinue = false;
        }

        public void ArrageSpellItemUiElements(bool isActive)
        {
            SpellImage.color = isActive == true ? ActiveColor : DisabledColor;
            UpgradeButton.image.color = isActive == true ? ActiveColor : DisabledColor;
            UpgradeBarImage.color = isActive == true ? ActiveColor : DisabledColor;
            AddButton.image.color = isActive == true ? ActiveColor : DisabledColor;
            ChiImage.color = isActive == true ? ActiveColor : DisabledColor;
            StarImage.color = isActive == true ? ActiveColor : DisabledColor;
            AddSpellBackgroundImage.color = isActive == true ? ActiveColor : DisabledColor;

            SpellImage.gameObject.SetActive(isActive);
            AddButton.gameObject.SetActive(isActive);
            UpgradeButton.gameObject.SetActive(isActive);
            UpgradeSlider.gameObject.SetActive(isActive);

            // Keys combine the spell type number and level; for example, type 3 at level 2 gives
            // "Game_Spell_Name_3_2".
            SpellNameText.text = LocalizationManager
                .GetTranslation("Game_Spell_Name" + string.Format("_{0}_{1}", (int) SpellType, CurrentSpellLevel))
                .ToUpper(PouSmash.UserCultereInfo);

            string desc =
                LocalizationManager.GetTranslation("Game_Spell_Desc" +
                                                   string.Format("_{0}_{1}", (int) SpellType, CurrentSpellLevel));

            // Only Hadouken's description is formatted with effectModifier1, and from level 4
            // upward the level-4 stats are used.
            if (SpellType == PlayerSpellTypes.Hadouken)
            {
                if (CurrentSpellLevel >= 4)
                {
                    double effectModifier1 = _pouSmash.Spells[PlayerSpellTypes.Hadouken].GetSpellStats(4).effectModifier1;

                    desc = string.Format(desc, effectModifier1);
                }
                else
                {
                    desc = string.Format(desc,
                        _pouSmash.Spells[PlayerSpellTypes.Hadouken].GetSpellStats(CurrentSpellLevel).effectModifier1);
                }
            }

            SpellDescriptionText.text = desc;

            SpellUpgradeText.color = isActive == true ? ActiveColor : DisabledColor;
            ChiAmountToAddText.color = isActive == true ? ActiveColor : DisabledColor;
            AmountLabel.color = isActive == true ? ActiveTextColor : DisabledColor;

            // Inactive rows show a full bar and a disabled upgrade button.
            UpdateUpgradeBar(!isActive);
        }

        public bool CheckSpellIsAvailable()
        {
            return _pouSmash.UserData.UserSpells.ContainsKey(SpellType);
        }

        public void IncreaseSelectedSpellAmount()
        {
            _selectedSpellAmount++;
            SelectedSpellAmountText.text = _selectedSpellAmount.ToString();
            SetChiAmountToAdd();
        }
        
        public void DecreaseSelectedSpellAmount()
        {
            // Keeps the amount at 1 or more.
            if (_selectedSpellAmount < 2)
            {
                return;
            }
            
            _selectedSpellAmount--;
            SelectedSpellAmountText.text = _selectedSpellAmount.ToString();
            SetChiAmountToAdd();
        }

        private void ArrangeUpgradeButtonUI(bool isUpgradeAvailable)
        {
            UpgradeBarImage.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;

            if (UpgradeIcon != null)
            {
                UpgradeIcon.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;
            }
            
            ChiBottleIcon.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;
            SpellUpgradeText.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;
            UpgradeBarSliderImage.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;
            UpgradeButtonBackground.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;

            // Besides recolouring, this also sets whether the upgrade button can be clicked.
            UpgradeButton.interactable = isUpgradeAvailable;
            UpgradeButton.image.color = isUpgradeAvailable == true ? ActiveColor : DisabledColor;
            UpgradeButtonText.text = isUpgradeAvailable == true ? LocalizationManager.GetTranslation("Common_Upgrade").ToUpper(PouSmash.UserCultereInfo) : LocalizationManager.GetTranslation("Common_UpgradeCompleted").ToUpper(PouSmash.UserCultereInfo);
        }
    }
}
