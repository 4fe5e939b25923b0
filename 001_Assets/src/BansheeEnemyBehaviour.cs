/*
 * Enemy that weaves sideways while advancing, teleports once after spawning and drains health on
 * contact. Move steers toward a point beside the base, and the side offset of that point follows
 * _targetValue. ReverseTargetMoveVectorCoroutine keeps lerping _targetValue toward its own
 * negation and then restarts itself. OnEnable schedules WaitUntilTeleportCoroutine, which starts
 * BansheeTeleport to hide the sprite, jump to a point from GetTeleportPositionVector and reappear,
 * with smash kills blocked throughout. Reaching the shield or the base starts SuckLifeCoroutine,
 * which stops the enemy and deals damage in ticks; while it runs, _isDraining makes any teleport
 * return at once.
 */
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class BansheeEnemyBehaviour : StandardEnemyBehaviour
{
    public AudioClip BurrowingAudioClip;
    /// <summary>
    /// Seconds between drain ticks and also the fraction of EnemyHitPower dealt per tick, so damage
    /// per second equals EnemyHitPower; for example, 0.1 gives ten ticks of a tenth each.
    /// </summary>
    public float DrainDelta = 0.1f;
    public float OffsetX = 2f;
    /// <summary>
    /// A teleport is skipped when the enemy is already this close to the aura.
    /// </summary>
    public float OffsetY = .5f;
    public AudioClip ReturningAudioClip;
    /// <summary>
    /// Scales _targetValue into a horizontal offset from the base for the steering point in Move;
    /// with _targetValue -1 and a value of 30, the point lies 30 units left of the base.
    /// </summary>
    public float SideSpeedMultiplier = 30f;
    public float SpeedMultiplier = 1.2f;
    /// <summary>
    /// Starting values for _targetValue; OnEnable picks one at random, and the oscillation then
    /// swings it between signs.
    /// </summary>
    public float _baseLeftValue = -1f;
    public float _baseRightValue = 1f;

    private AudioSource _burrowingAudioSource;

    private Coroutine _drainCoroutine;
    private Coroutine _waitCoroutine;

    private bool _isDraining;

    private Coroutine _moveCoroutine;

    /// <summary>
    /// Last steering point computed by Move; it is also drawn as a gizmo.
    /// </summary>
    private Vector3 _moveReferanceVector;
    private AudioSource _returningAudioSource;
    private Vector2 NewPositionVector;

    private Coroutine _teleportCoroutine;

    /// <summary>
    /// Signed side weight for steering, changed every fixed step by
    /// ReverseTargetMoveVectorCoroutine.
    /// </summary>
    private float _targetValue;

    #region COMMON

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
        // Handles from a previous activation go through NullCoroutine before the new coroutines
        // below are started.
        NullCoroutine(ref _teleportCoroutine);
        NullCoroutine(ref _drainCoroutine);
        NullCoroutine(ref _waitCoroutine);

        _collider.isTrigger = false;

        // Cleared so that a drain interrupted by disabling does not make BansheeTeleport exit on
        // the next activation.
        _isDraining = false;

        base.OnEnable();

        // Random.Range with ints excludes the upper bound, so it returns 0 or 1 and each side is
        // picked half the time.
        _targetValue = Random.Range(0, 2) == 1 ? _baseLeftValue : _baseRightValue;

        // One teleport 1 to 1.7 s after spawning, with 0.1 s spent hidden; in this class only
        // OnEnable schedules it.
        WaitUntilTeleport(Random.Range(1f, 1.7f), .1f);
        ReverseTargetMoveVector(.1f);
    }

    public override void OnDisable()
    {
        NullCoroutine(ref _teleportCoroutine);
        NullCoroutine(ref _drainCoroutine);
        NullCoroutine(ref _waitCoroutine);
        NullCoroutine(ref _moveCoroutine);

        base.OnDisable();
    }

    #endregion

    #region MOVE

    public override void Move()
    {
        // The steering point is not recomputed while this returns early, so the gizmo keeps
        // showing the last one.
        if (IsDead || IsStop || _pouSmash.GamePanelView.IsGamePaused) return;

        // Subtracting Vector3.left times the value adds it to x: a negative _targetValue puts the
        // point left of the base and a positive one puts it right.
        _moveReferanceVector = PouSmash.Instance.GamePanelView.BaseTransform.position - Vector3.left * _targetValue * SideSpeedMultiplier;

        // MoveTowards caps each frame's step at deltaTime × WalkSpeedY × SpeedMultiplier, so speed
        // stays constant while the path curves as the side point swings.
        transform.position = Vector3.MoveTowards(transform.position, _moveReferanceVector,
                                                 Time.deltaTime *
                                                 (float)WalkSpeedY *
                                                 SpeedMultiplier);
    }

    public IEnumerator ReverseTargetMoveVectorCoroutine(float epsilon)
    {
        // Polls every fixed step so a swing does not begin while paused; pauses that happen during
        // a swing are not checked.
        while (_pouSmash.GamePanelView.IsGamePaused)
        {
            yield return new WaitForFixedUpdate();
        }

        // Each swing aims at the negation of the current value, not at the original base values.
        var temp = -_targetValue;

        if (_targetValue < 0)
        {
            // Lerp with fixedDeltaTime closes that fraction of the remaining gap per fixed step
            // (2% at the 0.02 s default), so the loop ends once within epsilon. From -1 with
            // epsilon 0.1 it stops at about 0.9; the next swing aims at about -0.9 and stops near
            // -0.8, so each swing shrinks by about epsilon.
            while (_targetValue + epsilon < temp)
            {
                _targetValue = Mathf.Lerp(_targetValue, temp, Time.fixedDeltaTime);
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForFixedUpdate();

            // Starts a fresh coroutine for the next swing and overwrites _moveCoroutine. Once
            // |_targetValue| is at most epsilon/2, the loop condition is false from the start, so
            // the value stops changing while the restarts continue every fixed step.
            ReverseTargetMoveVector(epsilon);
        }

        else
        {
            while (_targetValue - epsilon > temp)
            {
                _targetValue = Mathf.Lerp(_targetValue, temp, Time.fixedDeltaTime);
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForFixedUpdate();

            ReverseTargetMoveVector(epsilon);
        }
    }

    public void ReverseTargetMoveVector(float epsilon)
    {
        _moveCoroutine = MELRETRACoroutineController.StartChildCoroutine(ReverseTargetMoveVectorCoroutine(epsilon));
    }

    #endregion

    #region TELEPORT

    public IEnumerator BansheeTeleport(float invisibleTime,
                                       bool OnlyBurrowAlongY = false)
    {
        // Exiting here leaves IsStop and IsKillableBySmash unchanged, so near the aura or while
        // draining the enemy does not teleport at all.
        if (
            Vector2.Distance(transform.position, PouSmash.Instance.GamePanelView.Aura.position) <= OffsetY
            || _isDraining)
        {
            yield break;
        }

        IsKillableBySmash = false;
        IsStop = true;

        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsTeleportingOut, typeof (bool), true.ToString()));

        // Dividing the clip length by the speed multiplier gives the real playback time; for
        // example, a 1 s clip at 2× waits 0.5 s.
        yield return EnemyTimeline.WaitForSeconds(EnemyAnimations.GetAnimationData("TeleportOut").AnimationClip.length /
                      EnemyAnimations.GetAnimationData("TeleportOut").AnimationSpeedMultiplier);

        // The sprite is hidden while the enemy is repositioned, so the jump itself is not visible.
        EnemySpriteRenderer.enabled = false;


        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsTeleportingOut, typeof (bool), false.ToString()));


        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsBurrowingToEarth, typeof (bool), true.ToString()));

        NewPositionVector = GetTeleportPositionVector(OnlyBurrowAlongY);
        // The Vector2 converts to a Vector3 with z set to 0.
        transform.position = NewPositionVector;
        yield return EnemyTimeline.WaitForSeconds(invisibleTime);


        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsBurrowingToEarth, typeof (bool), false.ToString()));


        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsComingUpFromEarth, typeof (bool), true.ToString()));


        EnemySpriteRenderer.enabled = true;

        yield return EnemyTimeline.WaitForSeconds(EnemyAnimations.GetAnimationData("TeleportIn").AnimationClip.length /
                      EnemyAnimations.GetAnimationData("TeleportIn").AnimationSpeedMultiplier);


        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsComingUpFromEarth, typeof (bool), false.ToString()));


        // Restored only after the TeleportIn animation finishes, so the enemy can neither move nor
        // be smashed at any point of the teleport.
        IsStop = false;
        IsKillableBySmash = true;
    }

    public void WaitUntilTeleport(float waitTime,
                                  float invisibleTime)
    {
        _waitCoroutine = MELRETRACoroutineController.StartChildCoroutine(WaitUntilTeleportCoroutine(waitTime, invisibleTime));
    }

    public IEnumerator WaitUntilTeleportCoroutine(float time,
                                                  float invisibleTime)
    {
        // Checks every 0.02 s; the main delay only starts counting once freezing ends.
        while (IsFrozen)
        {
            yield return EnemyTimeline.WaitForSeconds(.02f);
        }

        yield return EnemyTimeline.WaitForSeconds(time);

        _teleportCoroutine = MELRETRACoroutineController.StartChildCoroutine(BansheeTeleport(invisibleTime, OnlyBurrowAlongY: false));
    }

    /// <summary>
    /// Offsets the current position. The x offset depends on _spawnPosition and stays 0 when
    /// OnlyBurrowAlongY is true, while y always moves down by a random amount.
    /// </summary>
    public Vector2 GetTeleportPositionVector(bool OnlyBurrowAlongY)
    {
        var distanceToBase = Vector2.Distance(transform.position, PouSmash.Instance.GamePanelView.Aura.position);
        var distanceToLeft = Vector2.Distance(transform.position, PouSmash.Instance.GamePanelView.LeftBorder.position);
        var distanceToRight = Vector2.Distance(transform.position, PouSmash.Instance.GamePanelView.RightBorder.position);

        var randomSelection = false;

        var randomPositionX = 0f;
        var randomPositionY = 0f;

        if (!OnlyBurrowAlongY)
        {
            #region RANDOM POSITION X

            // Spawns 1 and 2 shift right by up to 5 minus the spawn value (0 to 4 for 1, 0 to 3
            // for 2); spawns 4 and 5 mirror this leftwards by up to 3 and 4.
            if (_spawnPosition == 1 || _spawnPosition == 2)
            {
                randomSelection = false;

                randomPositionX = Random.Range(0f, 5 - _spawnPosition);
            }
            else if (_spawnPosition == 4 || _spawnPosition == 5)
            {
                randomSelection = true;

                randomPositionX = Random.Range(-(_spawnPosition - 1), 0f);
            }
            else if (_spawnPosition == 3)
            {
                // The middle spawn picks a side at random and shifts at most 1.7 either way.
                randomSelection = Random.Range(0, 2) == 1;

                if (randomSelection)
                {
                    randomPositionX = Random.Range(-1.7f, 0);
                }
                else
                {
                    randomPositionX = Random.Range(0, 1.7f);
                }
            }
            else
            {
                // Any other spawn value leaves the x offset at 0.
                Debug.LogError("WRONG SPAWN POSITION!!!");
            }

            #endregion
        }

        #region RANDOM POSITION Y

        // The drop is chosen between 0 and the distance to the aura minus 2.75; with a distance of
        // 6 it is 0 to 3.25. Below a distance of 2.75 the range is negative, and Abs turns it into
        // a drop of up to 2.75 minus the distance.
        randomPositionY = Mathf.Abs(Random.Range(0, distanceToBase - 2.75f));

        #endregion

        var 
            tempPositionVector = transform.position + new Vector3(randomPositionX, -randomPositionY);

        return tempPositionVector;
    }

    #endregion

    #region DRAIN

    /// <summary>
    /// HitToShield and EnteredBaseArea start the same drain and differ only in which target loses
    /// health.
    /// </summary>
    public override void HitToShield()
    {
        _drainCoroutine = MELRETRACoroutineController.StartChildCoroutine(SuckLifeCoroutine(isShield: true, delta: DrainDelta));
    }

    public override void EnteredBaseArea(Vector3 hitPosition,
                                         Vector3 hitNormal)
    {
        _drainCoroutine = MELRETRACoroutineController.StartChildCoroutine(SuckLifeCoroutine(isShield: false, delta: DrainDelta));
    }

    public IEnumerator SuckLifeCoroutine(bool isShield, float delta)
    {
        // While this is set, BansheeTeleport exits immediately.
        _isDraining = true;
        IsStop = true;

        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsSuckingLife, typeof (bool), true.ToString()));

        if (isShield)
        {
            // Drains until the shield dies, the enemy dies or the game leaves the InGame state.
            while (PouSmash.Instance.GamePanelView.ShieldView.IsShieldAlive && !IsDead &&
                   GamePanelView.CurrentGameState == GameStates.InGame)
            {
                PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(Enemy.EnemyHitPower * delta);

                yield return EnemyTimeline.WaitForSeconds(delta);
            }
        }
        else
        {
            // The >= 0 test keeps draining while base health is exactly 0.
            while (PouSmash.Instance.CommonUiController.BaseHealthController.CurrentBaseHealth >= 0 && !IsDead &&
                   GamePanelView.CurrentGameState == GameStates.InGame)
            {
                _gamePanelView.BaseHeroBehaviour.Hit(Enemy.EnemyHitPower * delta);

                yield return EnemyTimeline.WaitForSeconds(delta);
            }
        }


        SetAnimationParameters(
            new AnimParam(AnimationParameters.IsSuckingLife, typeof (bool), false.ToString()));

        // Movement and teleporting become possible again only after the loop condition fails.
        IsStop = false;
        _isDraining = false;
    }

    #endregion

    #region GIZMOS

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1, 0, .5f);
        // Drawn on the same side as the steering point but scaled by 5 instead of
        // SideSpeedMultiplier; the second cube marks the actual steering point.
        Gizmos.DrawCube(PouSmash.Instance.GamePanelView.BaseTransform.position - Vector3.left * _targetValue * 5f,
                        Vector3.one);

        Gizmos.color = new Color(0, 1, 0);
        Gizmos.DrawCube(_moveReferanceVector, Vector3.one);
    }

    #endregion
}
