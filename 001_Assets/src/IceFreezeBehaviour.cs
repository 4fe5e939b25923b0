/*
 * Holds the freeze distance and duration that IceFreeze sets at spawn. On each enable it resets
 * the pooled throwable's rotation and state flags and sets its speed to 3, so a reused instance
 * starts from the same state.
 */
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers;
using UnityEngine;

public class IceFreezeBehaviour : BaseThrowableBehaviour
{
    public float FreezeDistance;
    public float FreezeDuration;
    public void OnEnable()
    {
        transform.rotation = Quaternion.identity;
        IsDestroyed = false;
        IsStop = false;
        IsTargetedRandomly = false;
        WeaponSpeed = 3f;
    }
}
