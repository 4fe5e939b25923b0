using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class BaykokEnemyBehaviour : StandardEnemyBehaviour
{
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

    public override void SetEnemyRotation()
    {
        base.SetEnemyRotation();
    }

    public override void TurnOppositeDirection(DirectionTypes directionType)
    {
        //change the enemy direction
        WalkSpeedX *= -1;
        EnemyDirection = directionType;

        if (directionType == DirectionTypes.Left)
        {
            EnemyMoveAnimator.SetInteger("Direction", 1);
        }
        else
        {
            EnemyMoveAnimator.SetInteger("Direction", 2);
        }
    }
}
