/*
 * An enemy that can take a random starting direction; as a forward-moving miniboss it walks
 * slowly, stops to prepare a charge within SprintingDistance of the hero's base, then moves on
 * with new speed values. SetEnemyFeatures clears _isSprinting and the animator flags for each
 * spawn. Update calls ChangeStance at most once per spawn, because _isSprinting stays true until
 * the next SetEnemyFeatures.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections;
using UnityEngine;

public class WhintosserEnemyBehaviour : StandardEnemyBehaviour
{
    //When true executes random direction change and executes it for every Whintosser-like enemy spawn
    //When false state direction from enemy generation
    public bool DetermineRandomDirection;

    private bool _isSprinting;
    public float SprintingDistance;

    /// <summary>
    /// Awake function called when this object becomes alive
    /// </summary>
    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Start function called when when the script is enabled.
    /// </summary>
    public override void Start()
    {
        base.Start();
    }

    public override void SetEnemyFeatures()
    {
        if (DetermineRandomDirection)
        {
            // Int range 0 to 2, upper bound excluded, cast to DirectionTypes by underlying value.
            EnemyDirection = (DirectionTypes)(byte)Random.Range(0, 3);
        }

        // Cleared so a reused enemy can charge again.
        _isSprinting = false;

        EnemyMoveAnimator.SetBool("IsSprinting", false);
        EnemyMoveAnimator.SetBool("IsWalking", false);
        EnemyMoveAnimator.SetBool("IsSprinting", false);
        EnemyMoveAnimator.SetBool("IsPreparingToCharge", false);

        base.SetEnemyFeatures();

        // Checked after the base set-up, which may change direction; only forward minibosses start
        // walking.
        if (EnemyDirection == DirectionTypes.Forward && IsMiniBoss)
        {
            EnemyMoveAnimator.SetBool("IsWalking", true);
            SetEnemyMovement(0.5f);
        }
    }
    /// <summary>
    /// Update function called when every frame.
    /// </summary>
    public override void Update()
    {
        base.Update();

        // Runs after the base Update each frame.
        if (Vector2.Distance(transform.position, Assets.Scripts.PouSmash.Instance.GamePanelView.BaseTransform.position) <= SprintingDistance && !_isSprinting && EnemyDirection == DirectionTypes.Forward && IsMiniBoss)
        {
            ChangeStance();
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public void ChangeStance()
    {
        _isSprinting = true;

        EnemyMoveAnimator.SetBool("IsPreparingToCharge", true);

        StartCoroutine(ChangeStanceCoroutine());
    }

    public IEnumerator ChangeStanceCoroutine()
    {
        EnemyMoveAnimator.SetBool("IsWalking", false);
        // The enemy stands still while preparing.
        SetMovementSpeed(0, 0, 1f);

        // Clip length over its speed multiplier: a 1.2 s clip at multiplier 2 waits 0.6 s, in
        // Unity's scaled time.
        yield return new WaitForSeconds(EnemyAnimations.GetAnimationData("PrepareToCharge").AnimationClip.length / EnemyAnimations.GetAnimationData("PrepareToCharge").AnimationSpeedMultiplier);

        EnemyMoveAnimator.SetBool("IsPreparingToCharge", false);
        SetMovementSpeed(0, 2f, 1.5f);
    }

    /// <summary>
    /// Flips the sign of the horizontal speed and fires the turn trigger matching the new
    /// direction: 1 for left, 2 otherwise.
    /// </summary>
    public override void TurnOppositeDirection(DirectionTypes directionType)
    {
        //change the enemy direction
        WalkSpeedX *= -1;
        EnemyDirection = directionType;

        if (directionType == DirectionTypes.Left)
        { 
            EnemyMoveAnimator.SetInteger("Direction", 1);
            EnemyMoveAnimator.SetTrigger("IsTurningLeftTrigger");
        }
        else
        {
            EnemyMoveAnimator.SetInteger("Direction", 2);
            EnemyMoveAnimator.SetTrigger("IsTurningRightTrigger");
        }
    }

    public void WalkThenCharge()
    {

    }
}
