/*
 * Spawns the green death throwable for the skill. UseSkill runs base.UseSkill, then fires a
 * successful skill-used event and spawns GreenDeathObject through the object pool under the game
 * panel, at the bottom spawn slider's position. It then starts the skill progress audio, which
 * GreenDeathWeapon stops in its OnDisable. Finally it stamps the skill's last-used time and adds
 * the throwable to the panel's SpawnedThrowables list. OnUseSpellRequestFinished handles an HTTP
 * reply: it spawns only on status 200, logs the response body otherwise, and fires the event
 * either way.
 */
using System;
using Assets.Scripts.Game.Views;
using BestHTTP;
using UnityEngine;

public class GreenDeath : Assets.Scripts.Game.Skills.SkillItem
{
    public GameObject GreenDeathObject;
    
    public GreenDeath()
    {
    }

    public override void UseSkill()
    {
        base.UseSkill();
        UseSpellWithoutRequest();
    }
    
    private void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
    {
        if (response.StatusCode == 200)
        {
            GameObject greenDeath = ObjectPoolManager.Spawn(GreenDeathObject, 
                Assets.Scripts.PouSmash.Instance.GamePanelView.transform, 
                Assets.Scripts.PouSmash.Instance.GamePanelView.transform.InverseTransformPoint(
                    Assets.Scripts.PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform.position));
        
            BaseThrowableBehaviour behaviour = greenDeath.GetComponent<BaseThrowableBehaviour>();
            greenDeath.SetActive(true);
            
            _pouSmash.UserData.UserSkills[PlayerSkillType].lastUsedTime = DateTime.UtcNow;
        }
        else
        {
            Debug.LogError("OnUseSkillRequestFinished FAILED !!!!! ERROR CODE :: " + response.DataAsText);
        }
        // Unlike UseSpellWithoutRequest, this always passes the current level's id, even in
        // DailySurvival.
        FireSkillUsedEvent(response.StatusCode == 200, PlayerSkillType, _pouSmash.UserData.UserSkills[PlayerSkillType].level, _pouSmash.LevelController.CurrentLevel.id);
    }

    private void UseSpellWithoutRequest()
    {
        // The event fires before the spawn, with success always true. The level id is 1000 in
        // DailySurvival and the current level's id otherwise.
        FireSkillUsedEvent(true, PlayerSkillType, _pouSmash.UserData.UserSkills[PlayerSkillType].level, Assets.Scripts.Game.GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.DailySurvival ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
        GameObject greenDeath = ObjectPoolManager.Spawn(GreenDeathObject, 
            Assets.Scripts.PouSmash.Instance.GamePanelView.transform, 
            Assets.Scripts.PouSmash.Instance.GamePanelView.transform.InverseTransformPoint(
                Assets.Scripts.PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform.position));
        
        // The object is activated before its BaseThrowableBehaviour is fetched, so that
        // component's OnEnable has already run when it is added to the list.
        greenDeath.SetActive(true);
        BaseThrowableBehaviour behaviour = greenDeath.GetComponent<BaseThrowableBehaviour>();
        Assets.Scripts.PouSmash.Instance.AudioController.PlaySkillProgressAudio(PouSmashLibrary.Data.Helpers.Enums.PlayerSkillTypes.GreenDeath, true);
        
        Debug.LogError(PlayerSkillType);
            
        _pouSmash.UserData.UserSkills[PlayerSkillType].lastUsedTime = DateTime.UtcNow;
        // The spawned throwable is added to the game panel's SpawnedThrowables list. Nothing in
        // this class removes it.
        _pouSmash.GamePanelView.SpawnedThrowables.Add(behaviour);
    }
    
}
