/*
 * Popup that shows each skill the player owns as a page of a horizontal scroll snap, kept in step
 * with a chakra nav bar. For the selected skill it shows the name, description, level, image and
 * upgrade options. Open sets the static Instance, subscribes to upgrade and page-change events,
 * builds the skill pages and selects the nav bar item for the episode chosen on the map. Picking a
 * nav bar item moves the scroll snap, and a page change updates the texts, the upgrade items and
 * the nav bar selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Raldadex.UI.HorizontalNavBar;
using Assets.Scripts.Game.Skills;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using I2.Loc;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Assets.Scripts.Game.Views
{
    public class SkillScreenView : PopupView
    {
        public static SkillScreenView Instance;
        public GameObject SkillItemGameObject;
        public HorizontalNavBar ChakraHorizontalNavBar;
        public RectTransform SkillItemsContainer;
        public RectTransform SkillItems;
        public Text SkillNameText;
        public Text ChakraNameText;
        public Text SkillInfoText;
        public Text SkillLevelText;
        public Image SkillInfoImage;
        public HorizontalScrollSnap HorizontalScrollSnap;
        public ScrollRect SkillIconsScrollRect;
        public List<SkillItemView> SkillItemsList;

        /// <summary>
        /// Episode ids are treated as 1-based: nav bar items and scroll pages are indexed by id
        /// minus one.
        /// </summary>
        private int _maxReachedEpisodeId;
        private int _currentEpisodeId;
        public List<SkillUpgradeItem> SkillUpgradeItems;
        /// <summary>
        /// Recreated on each Open, so it holds only the views created during that opening.
        /// </summary>
        private List<SkillItemView> _skillItemViewList;
        /// <summary>
        /// Kept for the life of the popup object, so each skill's page is instantiated once, even
        /// across several openings.
        /// </summary>
        private readonly List<SkillItemView> _instantiatedSkillItems = new List<SkillItemView>();


        private void OnEnable()
        {
            ChakraHorizontalNavBar.OnItemSelect += ChakraHorizontalNavBar_OnItemSelect;
        }

        private void OnDisable()
        {
            ChakraHorizontalNavBar.OnItemSelect -= ChakraHorizontalNavBar_OnItemSelect;
        }

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            Instance = this;
            SkillUpgradeItem.SkillUpgradeCompleted += SkillUpgradeItemOnSkillUpgradeCompleted;
            HorizontalScrollSnap.CurrentScreenHasChanged += HorizontalScrollSnapOnCurrentScreenHasChanged;
            _skillItemViewList = new List<SkillItemView>();
            InitSkillItem();

            _maxReachedEpisodeId = (int)PousmashUtil.GetMaxReachedEpisode(_pouSmash.UserData.UserProgress.MaxAchievedLevelId);
            _currentEpisodeId = (int)PouSmash.Instance.MapPanelView.SelectedEpisodeType;
            // Enables nav bar items up to the highest episode reached. For example, reaching
            // episode 3 enables three items, and a selected episode 2 highlights item 1.
            ChakraHorizontalNavBar.SetActiveItemCount(_maxReachedEpisodeId);
            ChakraHorizontalNavBar.SetActiveItem(_currentEpisodeId - 1);
        }

        protected override void OnClosed()
        {
            SkillUpgradeItem.SkillUpgradeCompleted -= SkillUpgradeItemOnSkillUpgradeCompleted;
            base.OnClosed();
        }

        public void InitSkillItem()
        {
            var index = 0;

            foreach (KeyValuePair<PlayerSkillTypes, Skill> skill in PouSmash.Instance.Skills)
            {
                // Skills the user does not own get no page.
                if (_pouSmash.UserData.UserSkills.ContainsKey(skill.Key))
                {
                    var isSkillItemAvailable = _instantiatedSkillItems.Any(s => s.SkillType == skill.Key);
                    if (isSkillItemAvailable == false)
                    {
                        var skillItemView = Instantiate(SkillItemGameObject).GetComponent<SkillItemView>();
                        _instantiatedSkillItems.Add(skillItemView);
                        HorizontalScrollSnap.AddChild(skillItemView.gameObject);
                        skillItemView.transform.localScale = Vector3.one;
                        // The scale is reset to one after the page is added to the scroll snap and
                        // before the view gets its skill.
                        skillItemView.InitSkillItem(skill.Key);
                        _skillItemViewList.Add(skillItemView);
                    }

                    // Every upgrade item is re-initialized for each owned skill in turn, so all of
                    // them end up set for the last owned skill of the loop.
                    foreach (SkillUpgradeItem item in SkillUpgradeItems)
                    {
                        item.InitUpgradeItem(skill.Key);
                    }
                }

                index++;
            }

            // Opens on the page whose index is the selected map episode minus one.
            HorizontalScrollSnap.GoToScreen((int)PouSmash.Instance.MapPanelView.SelectedEpisodeType - 1);
        }

        public void OnNextButtonClick()
        {
            HorizontalScrollSnap.NextScreen();
        }

        public void OnPreviousButtonClick()
        {
            HorizontalScrollSnap.PreviousScreen();
        }

        #region Event Handlers

        private void ChakraHorizontalNavBar_OnItemSelect(int index, Button button)
        {
            HorizontalScrollSnap.GoToScreen(index);
        }

        private void HorizontalScrollSnapOnCurrentScreenHasChanged(GameObject screenGameObject)
        {
            var currentSkillItemView = screenGameObject.GetComponent<SkillItemView>();
            // If the user does not own the page's skill, the texts stay unchanged.
            if (!_pouSmash.UserData.UserSkills.ContainsKey(currentSkillItemView.SkillType))
                return;
            // The localization keys end in the skill type number. For type 2 they are
            // "Game_Skill_Name_2" and "Game_Skill_Desc_2", and the label becomes "Chakra 2".
            SkillNameText.text = LocalizationManager.GetTranslation("Game_Skill_Name_" + (int)currentSkillItemView.SkillType).ToUpper(PouSmash.UserCultereInfo);
            SkillInfoText.text = LocalizationManager.GetTranslation("Game_Skill_Desc_" + (int)currentSkillItemView.SkillType);
            SkillLevelText.text = _pouSmash.UserData.UserSkills[currentSkillItemView.SkillType].level.ToString();
            ChakraNameText.text = string.Format("Chakra {0}", (int)currentSkillItemView.SkillType);

            SkillInfoImage.sprite = PouSmash.Instance.GeneralSpriteHandler.GetSkillInfoImageWithId(currentSkillItemView.SkillType);

            for (var index = 0; index < SkillUpgradeItems.Count; index++)
            {
                SkillUpgradeItems[index].InitUpgradeItem(currentSkillItemView.SkillType);
            }

            // The nav bar index is the skill type number minus one, so type 2 selects item 1.
            ChakraHorizontalNavBar.SetActiveItem((int)currentSkillItemView.SkillType - 1);
        }

        private void SkillUpgradeItemOnSkillUpgradeCompleted(bool isSuccess, PlayerSkillTypes skillType, int skillLevel)
        {
            // A failed upgrade leaves the screen as it is. On success, the level text and each
            // upgrade item's layout follow the new level.
            if (!isSuccess)
                return;

            SkillLevelText.text = skillLevel.ToString();

            for (int i = 0; i < SkillUpgradeItems.Count; i++)
            {
                SkillUpgradeItems[i].ArrangeSkillItemsUI(skillLevel);
            }
        }
        #endregion
    }
}
