/*
 * Stampede skill. UseSkill blocks re-entry, runs the base skill step, then spawns a pooled herd
 * just above the bottom spawn slider. It sets the herd's speed, scale and movement, stamps the
 * skill's last-used time and registers the herd in SpawnedThrowables before raising the skill-used
 * event. OnUseSpellRequestFinished does the same spawn as a BestHTTP callback, gated on status
 * 200.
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
    public class Stampede : SkillItem {

        public GameObject StampedeObject;
        /// <summary>
        /// Set before base.UseSkill and cleared on every path out of UseSkillWithoutRequest; a call
        /// that arrives while it is true returns at once.
        /// </summary>
        bool _isActive;
        public override void UseSkill() {
            if(_isActive)
                return;

            _isActive = true;
            base.UseSkill();
            UseSkillWithoutRequest();
        }

        void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            // Any status other than 200 skips the spawn, clears _isActive and logs the response
            // body, but the skill-used event still fires with success false.
            if (response.StatusCode == 200)
            {
                // InverseTransformPoint turns the slider's world position into GamePanelView local
                // space, and Vector3.up then lifts the spawn one local unit.
                GameObject throwable = ObjectPoolManager.Spawn(StampedeObject,
                    PouSmash.Instance.GamePanelView.transform,
                    PouSmash.Instance.GamePanelView.transform.InverseTransformPoint(
                        PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform
                            .position) + Vector3.up);
                
                var stampedeBehaviour = throwable.GetComponent<StampedeBehaviour>();
                var weapon = throwable.GetComponent<BaseThrowableBehaviour>();
                stampedeBehaviour.WeaponSpeed = 1.8f;
                stampedeBehaviour.transform.localScale = Vector3.one * 0.75f;
                stampedeBehaviour.IsMoving = true;
                StampedeObject.SetActive(true);
                _pouSmash.UserData.UserSkills[PlayerSkillType].lastUsedTime = DateTime.UtcNow;
                _pouSmash.GamePanelView.SpawnedThrowables.Add(weapon);

                _isActive = false;
            }
            else
            {
                _isActive = false;
                Debug.LogError("OnUseSkillRequestFinished FAILED !!!!! ERROR CODE :: " + response.DataAsText);
            }
            // Boss games report 1000 in place of a level id; every other game type reports
            // CurrentLevel.id.
            FireSkillUsedEvent(response.StatusCode == 200, PlayerSkillType, _pouSmash.UserData.UserSkills[PlayerSkillType].level,
                GamePanelView.CurrentGameType == GameTypes.Boss ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
        }

        void UseSkillWithoutRequest()
        {
            // Outside InGame nothing spawns and no skill-used event is raised, but _isActive is
            // still released so a later call can run.
            if(GamePanelView.CurrentGameState != GameStates.InGame)
            {
                _isActive = false;
                return;
            }
            GameObject throwable = ObjectPoolManager.Spawn(StampedeObject,
                PouSmash.Instance.GamePanelView.transform,
                PouSmash.Instance.GamePanelView.transform.InverseTransformPoint(
                    PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform.position) + Vector3.up);
            
            var stampedeBehaviour = throwable.GetComponent<StampedeBehaviour>();
            var weapon = throwable.GetComponent<BaseThrowableBehaviour>();
            // Pooled instances are reused, so speed, scale and IsMoving are set on every spawn and
            // overwrite whatever a recycled instance held.
            stampedeBehaviour.WeaponSpeed = 1.8f;
            stampedeBehaviour.transform.localScale = Vector3.one * 0.75f;
            stampedeBehaviour.IsMoving = true;
            StampedeObject.SetActive(true);
            _pouSmash.UserData.UserSkills[PlayerSkillType].lastUsedTime = DateTime.UtcNow;
            _pouSmash.GamePanelView.SpawnedThrowables.Add(weapon);

            _isActive = false;
            FireSkillUsedEvent(true, PlayerSkillType, _pouSmash.UserData.UserSkills[PlayerSkillType].level,
                GamePanelView.CurrentGameType == GameTypes.Boss ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
        }
    }
}
