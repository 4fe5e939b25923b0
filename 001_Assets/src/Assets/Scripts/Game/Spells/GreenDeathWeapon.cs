/*
 * Runs the trigger hits of a boomerang-style player weapon, and only while the game is in the
 * InGame state. Each enemy it hits takes a GreenDeath hit and uses up one bounce of the
 * BoomerangBehaviour on the same object. When no bounces remain, the boomerang is destroyed.
 * Border contacts are only logged, and any other player throwable it touches is destroyed.
 * OnEnable fetches the BoomerangBehaviour, so that component must sit on this GameObject before
 * any hits arrive. Disabling the object stops the skill progress audio that the green death skill
 * starts.
 */
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;

namespace Assets.Scripts.Game.Spells
{
   public class GreenDeathWeapon : CollidablePlayerWeapon
   {
      private BoomerangBehaviour _boomerangBehaviour;

      /// <summary>
      /// The lookup runs again on each enable, so a pooled instance that is reused picks up its own
      /// BoomerangBehaviour.
      /// </summary>
      private void OnEnable()
      {
         _boomerangBehaviour = GetComponent<BoomerangBehaviour>();
      }

      private void OnDisable()
      {
         PouSmash.Instance.AudioController.StopSkillProgressAudio();
      }

      public override void OnTriggerEnter2D(Collider2D otherCollider2D)
      {
         // Contacts outside the InGame state are ignored completely, so no bounce is spent and
         // nothing is destroyed.
         if (GamePanelView.CurrentGameState != GameStates.InGame)
         {
            return;
         }
            
         var collidableObject = otherCollider2D.transform.GetComponent<ICollidable>();

         if (collidableObject == null)
         {
            return;
         }
            
         var collidableEnemy = otherCollider2D.transform.GetComponent<CollidableEnemy>();

         switch (collidableObject.CollidableObjectType)
         {

            case CollidableObjectTypes.Enemy:
               // An Enemy-typed collider is expected to carry a StandardEnemyBehaviour. A friend
               // is skipped unless AffectsCivilians is set, and a skipped friend costs no bounce.
               var tempBehaviour = otherCollider2D.transform.GetComponent<StandardEnemyBehaviour>();
                  
               if (!AffectsCivilians && tempBehaviour.IsActuallyFriend)
               {
                  break;
               }
                    
               PouSmash.Instance.GamePanelView.HitToEnemy(tempBehaviour, HitTypes.GreenDeath);
               // For example, with NumberOfBounces at 3, the third counted hit brings it to 0 and
               // destroys the boomerang. If IsClearingAllTheEnemiesOnScreen is true, the boomerang
               // keeps flying instead and the counter keeps dropping below zero.
               _boomerangBehaviour.NumberOfBounces--;
               if (_boomerangBehaviour.NumberOfBounces <= 0 && !_boomerangBehaviour.IsClearingAllTheEnemiesOnScreen)
               {
                  _boomerangBehaviour.DestroyBoomerang();
               }
               break;
                
            case CollidableObjectTypes.Border:
               var border = otherCollider2D.transform.GetComponent<CollidableBorder>();

               // No border changes the weapon's path here: every case only logs, and the Bottom
               // case logs a warning.
               switch (border.BorderTypes)
               {
                  case BorderTypes.Top:
                     Debug.LogError("BORDER PASSED:  ");
                     break;
                  case BorderTypes.Left:
                  case BorderTypes.Right:
                     Debug.LogError("BORDER PASSED:  ");
                     break;
                  case BorderTypes.None:
                     break;
                  case BorderTypes.Bottom:
                     Debug.LogWarningFormat("Player weapon has reached bottom border, perhaps something has gone wrong?");
                     break;
                  default:
                     Debug.LogError("ALL BORDERS HAVE PASSED!!!!    " + gameObject.name);
                     break;
               }
               break;
            
            case CollidableObjectTypes.PlayerThrowable:
               // The other throwable is destroyed with HitTypes.Player, and this weapon carries
               // on.
               var playerThrowable = otherCollider2D.transform.GetComponent<BaseThrowableBehaviour>();
               playerThrowable.DestroyWeapon(HitTypes.Player);
               break;
         }
      }
   }
}
