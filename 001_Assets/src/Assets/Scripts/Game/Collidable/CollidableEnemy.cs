/*
 * Reacts when an enemy's collider physically hits other collidables. Side borders turn the enemy
 * back, the bottom border reports that it reached the base, the aura border registers a shield
 * hit, and touching another enemy adjusts draw order. Every reaction is a call on the
 * StandardEnemyBehaviour cached in Awake, so that component must sit on the same GameObject.
 * Objects without an ICollidable are ignored.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Collidable
{
    public class CollidableEnemy : CollidableObject
    {
        /// <summary>
        /// The enemy behaviour on this same GameObject, fetched once in Awake and used by every
        /// collision reaction.
        /// </summary>
        private StandardEnemyBehaviour _myStandardEnemyBehaviour;

        public override CollidableObjectTypes CollidableObjectType => CollidableObjectTypes.Enemy;

        /// <summary>
        /// Holds the StandardEnemyBehaviour of whatever this enemy last collided with; it is
        /// overwritten on every collision and read only in the Enemy case.
        /// </summary>
        private StandardEnemyBehaviour standardEnemyBehaviour;
        
        private void Awake()
        {
            _myStandardEnemyBehaviour = GetComponent<StandardEnemyBehaviour>();
        }

        /// <summary>
        /// RaycastOperations has an empty body here, so Update does no work each frame.
        /// </summary>
        private void Update()
        {
            RaycastOperations();
        }
        
        public override void OnCollisionEnter2D(Collision2D collision2D)
        {
            var collidable              = collision2D.transform.GetComponent<ICollidable>();
            var border                  = collision2D.transform.GetComponent<CollidableBorder>();
            var collidedTransform       = collision2D.transform;
            standardEnemyBehaviour      = collision2D.gameObject.GetComponent<StandardEnemyBehaviour>();
            
            if (collidable == null)
            {
                return;
            }
            
            switch (collidable.CollidableObjectType)
            {
                case CollidableObjectTypes.Border:
                    
                    // A Left border turns the enemy Right and a Right border turns it Left, but an
                    // enemy whose direction is None is not turned.
                    switch (border.BorderTypes)
                    {
                        case BorderTypes.Left:
                            
                            if (_myStandardEnemyBehaviour.EnemyDirection != DirectionTypes.None)
                                _myStandardEnemyBehaviour.TurnOppositeDirection(DirectionTypes.Right);
                            break;
                        case BorderTypes.Right:
                            
                            if (_myStandardEnemyBehaviour.EnemyDirection != DirectionTypes.None)
                                _myStandardEnemyBehaviour.TurnOppositeDirection(DirectionTypes.Left);
                            break;
                        case BorderTypes.Bottom:
                           // When Unity reports contacts, the first contact's point and normal are
                           // passed so the base-area reaction can be placed at the impact;
                           // otherwise the overload with no arguments is used.
                           if (collision2D.contacts != null && collision2D.contacts.Length > 0)
                               _myStandardEnemyBehaviour.EnteredBaseArea(
                                   hitPosition: collision2D.contacts[0].point, 
                                   hitNormal:  collision2D.contacts[0].normal);
                            else
                            {
                                _myStandardEnemyBehaviour.EnteredBaseArea();

                            }
                            break;
                        case BorderTypes.AuraHealth:
                            
                            _myStandardEnemyBehaviour.HitToShield();
                            break;
                    }
                    break;
                    // This case belongs to the outer switch. When the other enemy is lower on
                    // screen, its sorting order becomes this enemy's plus one so the lower enemy
                    // draws in front. For example, if this enemy is at order 5 and the other is
                    // below it, the other gets order 6.
                    case CollidableObjectTypes.Enemy:
                        if (collidedTransform.position.y < transform.position.y)
                        {
                            standardEnemyBehaviour.EnemySpriteRenderer.sortingOrder = _myStandardEnemyBehaviour.EnemySpriteRenderer.sortingOrder + 1;
                        }
                        break;
            }
        }

        public override void OnTriggerEnter2D(Collider2D otherCollider2D)
        {

        }

        public override void RaycastOperations()
        {
           
        }
    }
}
