/*
 * Slows every enemy the game panel collects. UseSpell returns early while a slow is running;
 * otherwise it sends a use-spell request. A 200 reply stamps the last-used time and, if the
 * panel's count for this spell is above zero, starts SlowTimeCoroutine through
 * MELRETRACoroutineController. The coroutine spends a charge, slows enemy movement and animation,
 * waits, and then restores speed 1. It raises the static SlowTimeStartedOrEnded event with true at
 * the start and false at the end. _isSpellActive covers the whole coroutine, and disabling the
 * component stops the coroutine and clears the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Spells;
using Assets.Plugins.Raldadex;
using PouSmashLibrary.Data.Spell;
using UnityEngine;

public class SlowTime : SpellItem
{
    public float Duration;
    public float SlowFactor;
    public bool AffectsCivilians;
    
    private bool _isSpellActive;
    private Coroutine _currentCoroutine;
    public PlayerSpell SlowTimeSpell = new PlayerSpell();

    public static event Action<bool> SlowTimeStartedOrEnded;
    
    public void Awake()
    {
        // The wait length is copied here once, in Awake. The coroutine tests Duration for zero but
        // waits on this copy.
        SlowTimeSpell.SpellDuration = Duration;
    }

    private void OnEnable()
    {
        SetSpellAmountLabel();
    }

    private void OnDisable()
    {
        if (_currentCoroutine != null)
        {
            MELRETRACoroutineController.StopChildCoroutine(_currentCoroutine);
            _isSpellActive = false;
        }
    }

    public override void Initialize()
    {
        SetSpellAmountLabel();
    }

    public override void UseSpell()
    {
        if (_isSpellActive)
        {
            return;
        }

        SendUseSpellRequest(OnUseSpellRequestFinished);
    }

    private void OnUseSpellRequestFinished(BestHTTP.HTTPRequest originalrequest, BestHTTP.HTTPResponse response)
    {
        // A missing reply or status 0 returns silently, with no log and no time stamp.
        if (response == null || response.StatusCode == 0)
        {
            return;
        }
        if (response.StatusCode == 200)
        {
            // The charge check uses the panel's SpellAmountDict rather than
            // CheckSpellAmountIsEnough.
            if (PouSmash.Instance.GamePanelView.SpellAmountDict[SpellType] > 0)
            {
                _currentCoroutine = MELRETRACoroutineController.StartChildCoroutine(SlowTimeCoroutine());
            }
            _pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
        }
        else
        {
            Debug.LogError("OnUseSpellRequestFinished FAILED   Error Code : " + response.StatusCode);
        }
    }

    public IEnumerator SlowTimeCoroutine()
    {
        _isSpellActive = true;
        FireSlowStartedEvent();
        
        DecreaseSpellAmount();
        SetSpellAmountLabel();
        
        // Slowing collects enemies with false, while restoring passes AffectsCivilians, so the two
        // calls can return different sets.
        foreach (var enemy in PouSmash.Instance.GamePanelView.CollectAllEnemiesCurrentlyOnLevel(false))
        {
            // For example, a SlowFactor of 0 gives movement 0.5 but animation speed 0, while a
            // SlowFactor of 0.3 gives 0.3 for both.
            if (SlowFactor == 0)
            {
                enemy.SetEnemyMovement(0.5f);
            }
            else
            {
                enemy.SetEnemyMovement(SlowFactor);
            }
            enemy.SetAnimationSpeed(SlowFactor);
        }

        // A Duration of 0 falls back to a five-second wait.
        if (Duration == 0)
        {
            yield return new WaitForSeconds(5f);
        }
        else
        {
            yield return new WaitForSeconds(SlowTimeSpell.SpellDuration);
        }
        
        foreach (var enemy in PouSmash.Instance.GamePanelView.CollectAllEnemiesCurrentlyOnLevel(AffectsCivilians))
        {
            enemy.SetEnemyMovement(1);
            enemy.SetAnimationSpeed(1);
        }
        
        FireSlowEndedEvent();
        _isSpellActive = false;
    }

    public void FireSlowStartedEvent()
    {
        // The null check skips the call when there are no subscribers. Because the event is
        // static, every SlowTime instance raises the same event.
        if (SlowTimeStartedOrEnded != null)
        {
            SlowTimeStartedOrEnded(true);
        }
    }

    public void FireSlowEndedEvent()
    {
        if (SlowTimeStartedOrEnded != null)
        {
            SlowTimeStartedOrEnded(false);
        }
    }
}
