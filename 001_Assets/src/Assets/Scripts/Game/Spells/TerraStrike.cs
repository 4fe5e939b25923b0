/*
 * TerraStrike skill. UseSkill runs the base skill step and then UseSpellWithoutRequest. That
 * method raises the skill-used event first, and only then spawns the pooled strike effect under
 * GamePanelView, activates it and starts its animation through SkillEffectBehaviour.
 * OnUseSpellRequestFinished is a BestHTTP callback that spawns only on status 200 and reports the
 * outcome either way.
 */
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Skills;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Logic;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;
using Facebook.Unity;
using I2.Loc;
using LitJson;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Game.Spells
{
    public class TerraStrike : SkillItem
    {

        public GameObject TerraStrikeObject;
        public override void UseSkill()
        {
            // There is no game-state or re-entry check here, unlike Stampede, so each call spawns
            // another effect.
            base.UseSkill();
            UseSpellWithoutRequest();
        }

        void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response.StatusCode == 200)
            {
                GameObject throwable = ObjectPoolManager.Spawn(TerraStrikeObject,
                    _pouSmash.GamePanelView.transform,
                    _pouSmash.GamePanelView.transform.InverseTransformPoint(
                        _pouSmash.GamePanelView.BottomRandomSpawnSlider.transform
                            .position));

                var weapon = throwable.GetComponent<BaseThrowableBehaviour>();
                throwable.SetActive(true);
                var skillEffect = throwable.GetComponent<SkillEffectBehaviour>();
                
                Debug.LogError(skillEffect == null);
                skillEffect.ActivateAnimation();
                _pouSmash.UserData.UserSkills[PlayerSkillType].lastUsedTime = DateTime.UtcNow;
                _pouSmash.GamePanelView.SpawnedThrowables.Add(weapon);
            }
            else
            {
                Debug.LogError("OnUseSkillRequestFinished FAILED !!!!! ERROR CODE :: " + response.DataAsText);
            }
            // This path always reports CurrentLevel.id, Boss games included.
            FireSkillUsedEvent(response.StatusCode == 200, PlayerSkillType, _pouSmash.UserData.UserSkills[PlayerSkillType].level,
                _pouSmash.LevelController.CurrentLevel.id);
        }

        void UseSpellWithoutRequest()
        {
            // The event is raised before the spawn, so listeners run before the effect exists.
            FireSkillUsedEvent(true, PlayerSkillType, 
                _pouSmash.UserData.UserSkills[PlayerSkillType].level, 
                GamePanelView.CurrentGameType == GameTypes.Boss ? 1000 : _pouSmash.LevelController.CurrentLevel.id);

            // The effect is spawned with only a parent; the request path also places it at the
            // bottom slider and adds it to SpawnedThrowables.
            var throwable = ObjectPoolManager.Spawn(TerraStrikeObject, _pouSmash.GamePanelView.transform);
            throwable.SetActive(true);
            var skillEffect = throwable.GetComponent<SkillEffectBehaviour>();
            skillEffect.ActivateAnimation();
            _pouSmash.UserData.UserSkills[PlayerSkillType].lastUsedTime = DateTime.UtcNow;
        }
    }
}
