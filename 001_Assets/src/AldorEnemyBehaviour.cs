/*
 * Enemy that shields itself at intervals. Each time it is enabled, it drops any shield it still
 * has. After a random delay of 0.5 to 1.5 s, it raises a walking shield and holds it for a random
 * 1 to 2 s. A Shield-type hit is absorbed instead of being passed to the base damage logic, and
 * the enemy braces in place for BraceTime. RaiseShield sets the animator flags and hands the
 * timing to ShieldProtectCoroutine, which marks the enemy shielded and blocks smash kills. When
 * the time is up, LowerShield clears all three animator flags and restores movement and smash
 * vulnerability.
 */
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class AldorEnemyBehaviour : StandardEnemyBehaviour
{
    /// <summary>
    /// Seconds the enemy stays stopped and shielded after bracing against a Shield hit; RaiseShield
    /// passes it to ShieldProtectCoroutine.
    /// </summary>
    public float BraceTime = 1f;
    public float ShieldWalkTime;

    private Coroutine _waitAndShieldWalkCoroutine;
    private Coroutine _shieldCoroutine;

    public bool IsShielded { get; set; }

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        base.Update();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Clears shield flags left over from a previous activation, so the IsShielded check in
        // RaiseShield does not block the new cycle.
        LowerShield();

        _waitAndShieldWalkCoroutine = MELRETRACoroutineController.StartChildCoroutine(WaitAndShieldWalk(Random.Range(.5f, 1.5f), Random.Range(1f, 2f)));
    }

    /// <summary>
    /// isBracing: False = Walking, True = Bracing
    /// </summary>
    /// <param name="isBracing">False = Walking, True = Bracing</param>
    public void RaiseShield(bool isBracing,
                            float shieldWalkTime = 0f)
    {
        // Once IsShielded is set, further requests are ignored, so a Shield hit during a shield
        // walk neither switches to bracing nor extends the timer.
        if (IsShielded) return;

        SetAnimationParameters(new AnimParam(AnimationParameters.IsShielded, typeof (bool), true.ToString()));

        if (isBracing)
        {
            SetAnimationParameters(new AnimParam(AnimationParameters.IsBracing, typeof (bool), true.ToString()));
        }
        else
        {
            SetAnimationParameters(new AnimParam(AnimationParameters.IsWalkingShield, typeof (bool), true.ToString()));
        }

        // shieldWalkTime is only used when walking; bracing waits for BraceTime instead.
        _shieldCoroutine = MELRETRACoroutineController.StartChildCoroutine(ShieldProtectCoroutine(isBracing, shieldWalkTime, BraceTime));
    }

    public void LowerShield()
    {
        SetAnimationParameters(new AnimParam(AnimationParameters.IsShielded, typeof (bool), false.ToString()));

        SetAnimationParameters(new AnimParam(AnimationParameters.IsWalkingShield, typeof (bool), false.ToString()));

        SetAnimationParameters(new AnimParam(AnimationParameters.IsBracing, typeof (bool), false.ToString()));

        IsStop = false;
        IsKillableBySmash = true;
        IsShielded = false;
    }

    public IEnumerator ShieldProtectCoroutine(bool isBracing,
                                              float shieldWalkTime,
                                              float braceTime)
    {
        IsShielded = true;
        IsKillableBySmash = false;

        if (isBracing)
        {
            IsStop = true;
            // IsStop holds the enemy in place for the brace; the walk branch keeps it moving while
            // protected.
            yield return EnemyTimeline.WaitForSeconds(braceTime);
        }
        else
        {
            yield return EnemyTimeline.WaitForSeconds(shieldWalkTime);
        }

        LowerShield();
    }

    public IEnumerator WaitAndShieldWalk(float delay,
                                         float shieldWalkTime)
    {
        yield return EnemyTimeline.WaitForSeconds(delay);
        RaiseShield(isBracing: false, shieldWalkTime: shieldWalkTime);
    }

    public override bool TakeDamage(HitTypes hitType)
    {
        if (hitType == HitTypes.Shield)
        {
            RaiseShield(isBracing: true);
            // Returns false without calling the base, so the hit is absorbed and triggers a brace
            // instead.
            return false;
        }

        return base.TakeDamage(hitType);
    }
}
