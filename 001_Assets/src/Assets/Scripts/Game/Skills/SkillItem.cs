using System;
using Assets.Scripts.Helpers.Requests.Logic;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Skills
{
    /// <summary>
    /// Base of the episode skills (TerraStrike, GreenDeath, Stampede).
    /// </summary>
    public class SkillItem : MonoBehaviour
    {
        // Success, skill, skill level, level id (1000 in survival)
        public static Action<bool, PlayerSkillTypes, int, int> SkillUsedEvent;

        public PlayerSkillTypes PlayerSkillType;

        protected PouSmash _pouSmash => PouSmash.Instance;

        /// <summary>
        /// Tells the server and the game a skill was used; the subclasses cast it.
        /// </summary>
        public virtual void UseSkill()
        {
            LogicRequestHelper.UseSkill(PlayerSkillType);
            _pouSmash.GamePanelView.FireSkillUsed((int)PlayerSkillType);
        }

        public void FireSkillUsedEvent(bool isSuccessful, PlayerSkillTypes skillType, int skillLevel, int levelId)
        {
            if (SkillUsedEvent != null)
            {
                SkillUsedEvent(isSuccessful, skillType, skillLevel, levelId);
            }
        }
    }
}
