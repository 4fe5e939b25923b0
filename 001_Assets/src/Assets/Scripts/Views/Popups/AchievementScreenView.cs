/*
 * Shows the achievements list popup together with overall progress. The item container stays
 * hidden while the popup opens and is shown in OnOpened. OnOpened then fills in the total progress
 * and squashes the list before springing it back to full size. When that tween ends, it scrolls to
 * the last completed achievement's item. For the first 0.6 s, scroll inertia is off and movement
 * is clamped while that scripted snap happens, and then normal scrolling returns.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class AchievementScreenView : PopupView
    {
        [Header("Achievement Screen Variables")]
        public Slider TotalProgressSlider;
        public Text TotalProgressText;
        public GameObject AchievementItemPrefab;
        public ScrollRect AchievementsScrollRect;
        public RectTransform AchievementItemsContainer;
        
        private PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
            AchievementItemsContainer.gameObject.SetActive(false);
        }
        
        protected override void Close()
        {
            base.Close();
        }

        protected override void OnOpened()
        {
            base.OnOpened();
            AchievementItemsContainer.gameObject.SetActive(true);
            Initialize();
        }

        private void Initialize()
        {
            // Divides completed by total as floats: 12 of 40 gives a slider value of 0.3 and the
            // text "12/40". With a total of zero, the slider value is NaN.
            TotalProgressSlider.value = (float)_pouSmash.AchievementController.CompletedAchievementCount / (float)_pouSmash.AchievementController.TotalAchievementCount;

            TotalProgressText.text = _pouSmash.AchievementController.CompletedAchievementCount + "/" + _pouSmash.AchievementController.TotalAchievementCount;
            BaseAchievement lastCompletedAchievement = _pouSmash.AchievementController.GetLastCompletedAchievement();
            AchievementsScrollRect.inertia = false;
            AchievementsScrollRect.movementType = ScrollRect.MovementType.Clamped;
            // The list starts at 30% height and grows back over 0.3 s. The snap runs when that
            // tween completes, by which time the list is at full size.
            AchievementItemsContainer.parent.localScale = new Vector3(1f, .3f, 1f);
            LeanTween.scale(AchievementItemsContainer.parent.gameObject, Vector3.one, .3f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
            {        
                if (lastCompletedAchievement != null)
                {
                    // Looks up that achievement's item view in the controller's dictionary; a
                    // missing key throws KeyNotFoundException.
                    RectTransform achievementTransform = _pouSmash.AchievementController.AchievementItemsDict[lastCompletedAchievement].GetComponent<RectTransform>();
                    SnapToScrollItem(achievementTransform);
                }
            });
            MELRETRACoroutineController.DoAfterGivenTime(.6f, () =>
            {
                AchievementsScrollRect.inertia = true;
                AchievementsScrollRect.movementType = ScrollRect.MovementType.Elastic;
                AchievementsScrollRect.decelerationRate = .135f;
            }); 
        }
        public AchievementItemView CreateAchievementItem(BaseAchievement achievement)
        {
            GameObject itemObject = Instantiate(AchievementItemPrefab, AchievementItemsContainer);
            AchievementItemView item = itemObject.GetComponent<AchievementItemView>();
            item.SetAchievementValues(achievement);
            
            return item;
        }

        public void SnapToScrollItem(RectTransform target)
        {
            // Forces a layout pass so that item positions are current before they are read.
            Canvas.ForceUpdateCanvases();

            // Both points are converted into the scroll rect's local space before subtracting, and
            // then 250 units are taken off Y. For example, a container at (0, 0) with its target
            // at (0, -900) gives an anchored position of (0, 650).
            AchievementItemsContainer.anchoredPosition =
                (Vector2)AchievementsScrollRect.transform.InverseTransformPoint(AchievementItemsContainer.position)
                - (Vector2)AchievementsScrollRect.transform.InverseTransformPoint(target.position) - new Vector2(0, 250);
        }
    }
}
