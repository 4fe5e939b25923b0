/*
 * Moves a flying enemy toward a point beside the hero's base whose sideways offset keeps swinging
 * between _baseLeftValue and _baseRightValue, so it weaves as it approaches. OnEnable picks a
 * random starting side and starts a coroutine that eases _targetValue toward its own negation and
 * then restarts itself. Move reads the current value each frame, and OnDisable stops the
 * coroutine.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using System.Collections;
using UnityEngine;

public class FlyingHeadEnemyBehaviour : StandardEnemyBehaviour
{
    public float _baseLeftValue = -1;
    public float _baseRightValue = 1;
    public float SpeedMultiplier = 1.2f;
    public float SideSpeedMultiplier = 30;

    private float _targetValue;

    private Vector3 _moveReferanceVector;

    private Coroutine _myCoroutine;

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

    /// <summary>
    /// Update function called when every frame.
    /// </summary>
    public override void Update()
    {
        base.Update();
    }


    public override void OnEnable()
    {
        base.OnEnable();

        // The int overload returns 0 or 1, so each side is equally likely; 1 picks the left value.
        _targetValue = Random.Range(0, 2) == 1 ? _baseLeftValue : _baseRightValue;

        ReverseTargetMoveVector(0.1f);
    }

    public override void OnDisable()
    {
        if(_myCoroutine != null)
        {
            Assets.Plugins.Raldadex.MELRETRACoroutineController.StopChildCoroutine(_myCoroutine);
            _myCoroutine = null;
        }
        base.OnDisable();
    }


    public override void Move()
    {
        if (IsDead || IsStop || _pouSmash.GamePanelView.IsGamePaused)
            return;

        // The goal is offset along x by _targetValue × SideSpeedMultiplier: with -1 and 30 it lies
        // 30 units left of the base.
        _moveReferanceVector = (Vector3)Assets.Scripts.PouSmash.Instance.GamePanelView.BaseTransform.position - Vector3.left * _targetValue * SideSpeedMultiplier;

        // Approach speed is WalkSpeedY × SpeedMultiplier per second.
        transform.position = Vector3.MoveTowards(transform.position, _moveReferanceVector, Time.deltaTime * (float)WalkSpeedY * SpeedMultiplier);
    }

    public IEnumerator ReverseTargetMoveVectorCoroutine(float epsilon)
    {
        // Does not start a swing while paused.
        while (_pouSmash.GamePanelView.IsGamePaused)
        {
            yield return new WaitForFixedUpdate();
        }

        // Each swing aims at the negation of wherever the previous swing stopped.
        var temp = -_targetValue;

        if (_targetValue < 0)
        {
            // Lerps by fixedDeltaTime per physics step and stops within epsilon. From -1 with
            // epsilon 0.1 it stops at about 0.9, so the next goal is about -0.9.
            while ((_targetValue + epsilon) < temp)
            {
                _targetValue = Mathf.Lerp(_targetValue, temp, Time.fixedDeltaTime);
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForFixedUpdate();
            ReverseTargetMoveVector(epsilon);
        }
        else
        {
            while ((_targetValue - epsilon) > temp)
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
        // Overwrites the handle on each restart so OnDisable stops the current swing.
        _myCoroutine = Assets.Plugins.Raldadex.MELRETRACoroutineController.StartChildCoroutine(ReverseTargetMoveVectorCoroutine(epsilon));
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0f, 0.5f);
        // Draws the side offset scaled by 5; the green cube is the actual move goal.
        Gizmos.DrawCube((Vector3)Assets.Scripts.PouSmash.Instance.GamePanelView.BaseTransform.position - (Vector3.left * _targetValue * 5), Vector3.one);

        Gizmos.color = new Color(0f, 1f, 0f);
        Gizmos.DrawCube(_moveReferanceVector, Vector3.one);

    }
}
