/*
 * Handles a player-thrown weapon entering triggers during play. Touching an enemy hits it through
 * GamePanelView.HitToEnemy as a spell and clears the throwable's IsMoving flag, and side and top
 * borders also clear IsMoving. Civilians, marked by IsActuallyFriend, are skipped unless
 * AffectsCivilians is set. Physical collisions and other enemy weapons are ignored, and the bottom
 * border only logs a warning.
 */
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class CollidablePlayerWeapon : CollidableObject
{
    /// <summary>
    /// Protected and fetched on each enable, so subclasses can use the throwable on the same
    /// GameObject.
    /// </summary>
    protected BaseThrowableBehaviour _baseThrowableBehaviour;
	
    /// <summary>
    /// Hidden from the inspector, so it stays false unless code sets it.
    /// </summary>
    [HideInInspector]
    public bool AffectsCivilians;

    /// <summary>
    /// Other collidables that check the type see this weapon as Player.
    /// </summary>
    public override CollidableObjectTypes CollidableObjectType => CollidableObjectTypes.Player;

    public void OnEnable()
    {
        _baseThrowableBehaviour = GetComponent<BaseThrowableBehaviour>();
    }

    public override void OnCollisionEnter2D(Collision2D collision2D)
    {
        
    }

    public override void OnTriggerEnter2D(Collider2D otherCollider2D)
    {
        if(GamePanelView.CurrentGameState != GameStates.InGame)
            return;

        var collidable = otherCollider2D.transform.GetComponent<ICollidable>();

        if (collidable == null)
        {
            return;
        }
        
        var enemyInstance = otherCollider2D.transform.GetComponent<CollidableEnemy>();

        switch (collidable.CollidableObjectType)
        {
            case CollidableObjectTypes.Enemy:
                var enemyBehaviour = otherCollider2D.transform.GetComponent<StandardEnemyBehaviour>();
                // A civilian causes a return before the hit, so IsMoving stays as it was.
                if (!AffectsCivilians && enemyBehaviour.IsActuallyFriend)
                    return;
                
                PouSmash.Instance.GamePanelView.HitToEnemy(enemyBehaviour, HitTypes.Spell);
                _baseThrowableBehaviour.IsMoving = false;
                break;
            case CollidableObjectTypes.Border:
                
                var borderInstance = otherCollider2D.transform.GetComponent<CollidableBorder>();
                switch (borderInstance.BorderTypes)
                {
                    case BorderTypes.Left:
                    case BorderTypes.Right:
                    case BorderTypes.Top:
                        _baseThrowableBehaviour.IsMoving = false;
                        Debug.LogError("BORDER PASSED:  ");
                        break;
                    case BorderTypes.Null:
                        
                        break;
                    // The bottom border only logs a warning and leaves the weapon's movement flag
                    // untouched.
                    case BorderTypes.Bottom:
                       Debug.LogWarningFormat("Player weapon has reached bottom border, perhaps something has gone wrong?");
                        
                        break;
                    default:
                        
                        Debug.LogError("ALL BORDERS HAVE PASSED!!!!    " + gameObject.name);
                        break;
                }
                break;
            case CollidableObjectTypes.EnemyWeapon:
                
                break;
        }

    }

    

    public override void RaycastOperations()
    {
      
    }
}
