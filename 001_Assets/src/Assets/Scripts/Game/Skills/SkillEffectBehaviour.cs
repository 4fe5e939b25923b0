/*
 * Fires the effect's animator trigger, then waits for the length of the first clip in the
 * animator's controller before resetting the trigger and recycling the object through the pool
 * manager. A second activation before that wait ends stops the pending wait and starts a new one,
 * so the object is recycled once, timed from the latest activation.
 */
using System.Collections;
using Assets.Plugins.Raldadex;
using UnityEngine;

/// <summary>
/// The visual of a skill (TerraStrike): plays its animation once and returns the effect to the pool when it ends.
/// </summary>
public class SkillEffectBehaviour : MonoBehaviour
{
    public Animator EffectAnimator;
    public string ActivateTrigger = "Activate";

    private Coroutine _effectCoroutine;

    public void ActivateAnimation()
    {
        if (EffectAnimator == null)
        {
            EffectAnimator = GetComponent<Animator>();
        }

        EffectAnimator.SetTrigger(ActivateTrigger);

        if (_effectCoroutine != null)
        {
            MELRETRACoroutineController.StopChildCoroutine(_effectCoroutine);
        }

        _effectCoroutine = MELRETRACoroutineController.StartChildCoroutine(EffectCoroutine(GetAnimationLength()));
    }

    public void ResetAnimator()
    {
        if (EffectAnimator != null)
        {
            EffectAnimator.ResetTrigger(ActivateTrigger);
        }
    }

    private float GetAnimationLength()
    {
        var controller = EffectAnimator.runtimeAnimatorController;
        // With no controller or no clips the length is 0, so the wait ends straight away instead
        // of failing.
        return controller != null && controller.animationClips.Length > 0 ? controller.animationClips[0].length : 0f;
    }

    private IEnumerator EffectCoroutine(float animationLength)
    {
        yield return new WaitForSeconds(animationLength);

        _effectCoroutine = null;
        ResetAnimator();
        ObjectPoolManager.Recycle(gameObject);
    }
}
