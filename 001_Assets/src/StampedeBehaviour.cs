/*
 * Stampede herd throwable: each time it is enabled, every animator in AnimalAnimators restarts its
 * first clip at a random normalized time from 0 to 1, so the animals run out of step.
 */
using System;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class StampedeBehaviour : BaseThrowableBehaviour {
    public bool AffectsCivilians;
    public Animator[] AnimalAnimators;
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    private void OnEnable()
    {
        for (int i = 0; i < AnimalAnimators.Length; i++)
        {
            float playFrom = UnityEngine.Random.Range(0f, 1f);
            AnimalAnimators[i].Play(AnimalAnimators[i].runtimeAnimatorController.animationClips[0].name, -1, playFrom);
        }
    }
}
