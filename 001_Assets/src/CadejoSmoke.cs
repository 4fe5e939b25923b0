/*
 * A pooled smoke effect: each enable sets both particle systems to emit 60 per second, plays the
 * first, and schedules a coroutine that, after SmokeTime seconds on an enemy-clock timeline, cuts
 * both emissions to zero and recycles the object one second later. The timeline is created in
 * Awake, which runs before OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game.Views;
using Chronos;
using UnityEngine;


public class CadejoSmoke : BaseThrowableBehaviour
{
    private Timeline _smokeTimeline;
    public ParticleSystem SmokeParticleSystem;
    public ParticleSystem SmokeParticleSystem2;
    
    public float SmokeTime { get; set; }

    public void Awake()
    {
        _smokeTimeline = gameObject.AddComponent<Timeline>();
        _smokeTimeline.mode = TimelineMode.Global;
        _smokeTimeline.globalClockKey = "Enemy";
        _smokeTimeline.rewindable = false;
    }

    public override void FixedUpdate()
    {

    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    public void OnEnable()
    {
        var emission = SmokeParticleSystem.emission;
        emission.rateOverTime = 60;
        
        var emission2 = SmokeParticleSystem2.emission;
        emission2.rateOverTime = 60;
        
        // Reset on every enable, so a value assigned before activation is overwritten.
        SmokeTime = 3f;
        
        SmokeParticleSystem.Play();
        
        
        MELRETRACoroutineController.StartChildCoroutine(DestroySmoke(SmokeTime));
    }

    public IEnumerator DestroySmoke(float time)
    {
        yield return _smokeTimeline.WaitForSeconds(time);
        var em = SmokeParticleSystem.emission;
        em.rateOverTime = 0;
        
        var em2 = SmokeParticleSystem2.emission;
        em2.rateOverTime = 0;
        
        // The extra second lets already emitted particles fade before the object returns to the
        // pool.
        yield return _smokeTimeline.WaitForSeconds(1f);
        ObjectPoolManager.Recycle(gameObject);
    }
}
