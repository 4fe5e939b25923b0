/*
 * Stores the skill that a page was initialised with and, when an image is assigned, shows that
 * skill's picture from the shared sprite handler; SkillType can only be set through InitSkillItem.
 */
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    /// <summary>
    /// One skill's page in the skill screen.
    /// </summary>
    public class SkillItemView : MonoBehaviour
    {
        public Image SkillImage;

        public PlayerSkillTypes SkillType { get; private set; }

        public void InitSkillItem(PlayerSkillTypes skillType)
        {
            SkillType = skillType;

            if (SkillImage != null)
            {
                SkillImage.sprite = PouSmash.Instance.GeneralSpriteHandler.GetSkillImageWithId(skillType);
            }
        }
    }
}
