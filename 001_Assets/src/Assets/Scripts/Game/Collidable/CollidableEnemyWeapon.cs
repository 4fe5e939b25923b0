/*
 * Applies an enemy projectile's damage when it reaches the player's side. On the bottom border it
 * damages the hero and destroys itself as a base hit; on the aura border it drains the shield and
 * destroys itself as an aura hit. The same handling runs from both the collision and the trigger
 * callback, so it works whether the weapon's collider is a trigger or not. Damage and destruction
 * come from the BaseThrowableBehaviour on the same object, and nothing happens outside the InGame
 * state.
 */
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Collidable
{
    public class CollidableEnemyWeapon : CollidableObject
    {
        /// <summary>
        /// Fetched again each time the object is enabled, so it always refers to the component on
        /// this GameObject.
        /// </summary>
        private BaseThrowableBehaviour _baseThrowableBehaviour;

        public override CollidableObjectTypes CollidableObjectType => CollidableObjectTypes.EnemyWeapon;

        private void OnEnable()
        {
            _baseThrowableBehaviour = GetComponent<BaseThrowableBehaviour>();
        }

        private void Update()
        {
           
        }

        /// <summary>
        /// Hits against other enemy weapons are ignored, so projectiles never deal damage by
        /// touching each other. Borders other than Bottom and AuraHealth, and collidables that are
        /// not borders, cause no effect.
        /// </summary>
        public override void OnCollisionEnter2D(Collision2D collision2D)
        {
            if(GamePanelView.CurrentGameState != GameStates.InGame)
                return;
            
            var collidable = collision2D.transform.GetComponent<ICollidable>();
            var border     = collision2D.transform.GetComponent<CollidableBorder>();
            
            if (collidable == null)
            {
                return;
            }

            if (collidable.CollidableObjectType != CollidableObjectTypes.EnemyWeapon)
            {
                if (border != null && border.BorderTypes == BorderTypes.Bottom)
                {
                    PouSmash.Instance.GamePanelView.BaseHeroBehaviour.Hit(_baseThrowableBehaviour.WeaponDamage);
                    _baseThrowableBehaviour.DestroyWeapon(HitTypes.PlayerBaseHit);
                }
                else if (border != null && border.BorderTypes == BorderTypes.AuraHealth)
                {
                    PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(_baseThrowableBehaviour.WeaponDamage);
                    _baseThrowableBehaviour.DestroyWeapon(HitTypes.AuraHit);
 
                    
                }
            }
        }

        /// <summary>
        /// Mirrors OnCollisionEnter2D step for step, so any change to the damage rules has to be
        /// made in both methods to keep collider and trigger behaviour the same.
        /// </summary>
        public override void OnTriggerEnter2D(Collider2D otherCollider2D)
        {
            if(GamePanelView.CurrentGameState != GameStates.InGame)
                return;

            var collidable = otherCollider2D.transform.GetComponent<ICollidable>();
            var border     = otherCollider2D.transform.GetComponent<CollidableBorder>();
            
            if (collidable == null)
            {
                return;
            }

            if (collidable.CollidableObjectType != CollidableObjectTypes.EnemyWeapon)
            {
                if (border != null && border.BorderTypes == BorderTypes.Bottom)
                {
                    PouSmash.Instance.GamePanelView.BaseHeroBehaviour.Hit(_baseThrowableBehaviour.WeaponDamage);
                    _baseThrowableBehaviour.DestroyWeapon(HitTypes.PlayerBaseHit);
                }
                else if (border != null && border.BorderTypes == BorderTypes.AuraHealth)
                {
                    PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(_baseThrowableBehaviour.WeaponDamage);
                     _baseThrowableBehaviour.DestroyWeapon(HitTypes.AuraHit);
 
                    
                }
            }	
            
            
        }

        public override void RaycastOperations()
        {
        
        }
    }
}
