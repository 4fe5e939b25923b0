/*
 * Sweeps a freeze area up the screen. On enable it moves its collider offset down to y = -210 and
 * then raises the offset each frame, so the trigger passes across the screen. It calls TakeDamage
 * with IceFreeze on each enemy it touches, touching friends only when AffectsCivilians is set, and
 * it destroys other player throwables. FreezeDuration is read only after the next fixed update,
 * not at enable time. At that point a coroutine starts that destroys the object through
 * IceFreezeBehaviour once the duration has passed.
 */
using System.Collections;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;
using Assets.Plugins.Raldadex;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Assets.Scripts.Game;

public class IceFreezeWeapon : CollidablePlayerWeapon
{
	private IceFreezeBehaviour _iceFreezeBehaviour;
	private Collider2D _collider;
	private float _increment;
	
	
	private void Start()
	{
	}

	private void Update()
	{
		var distance = Vector2.Distance(transform.position, Assets.Scripts.PouSmash.Instance.GamePanelView.BottomBorder.position);
		// The offset becomes the running increment, -210, -208 and so on, and stops once it
		// reaches 180. That takes 196 frames, so the sweep speed depends on the frame rate. The x
		// offset is forced to 0.
		if (_collider.offset.y < 180)
		{
			_collider.offset = Vector2.up * _increment;
			_increment += 2;
		}			
	}

	public void OnEnable()
	{
		// These lookups are cached, so a pooled instance only fetches its components on its first
		// enable.
		if (_collider == null)
		{
			 _collider = GetComponent<Collider2D>();
		}
        
		_collider.offset = new Vector2(0, -210f);
		// Resetting the increment to -210 on every enable makes each reuse start its sweep from
		// the bottom again.
		_increment = _collider.offset.y;
		
		if (_iceFreezeBehaviour == null)
		{
			_iceFreezeBehaviour = GetComponent<IceFreezeBehaviour>();
		}
		
		// The duration is read inside the deferred callback, after the next fixed update, rather
		// than at enable time.
		MELRETRACoroutineController.DoAfterFixedUpdate(delegate
		{
			Debug.LogError("FREEZE DURATION: " + _iceFreezeBehaviour.FreezeDuration);
			StartCoroutine(WaitAndFadeCoroutine(_iceFreezeBehaviour.FreezeDuration));
		});
	}

	public override void OnTriggerEnter2D(Collider2D otherCollider2D)
  {
     if(Assets.Scripts.Game.GamePanelView.CurrentGameState != GameStates.InGame)
     {
        return;
     }
     var collidableObject = otherCollider2D.transform.GetComponent<ICollidable>();
     if (collidableObject == null)
     {
        return;
     }

     switch (collidableObject.CollidableObjectType)
     {

        case CollidableObjectTypes.Enemy:
           var standardEnemy = otherCollider2D.transform.GetComponent<StandardEnemyBehaviour>();
           
           // A friend is skipped unless AffectsCivilians is set.
           if(!AffectsCivilians && standardEnemy.IsActuallyFriend)
              break;
           
           standardEnemy.TakeDamage(HitTypes.IceFreeze);

           break;

        case CollidableObjectTypes.Border:
           var border = otherCollider2D.transform.GetComponent<CollidableBorder>();

           // No border affects this weapon. Only Bottom and unknown values produce a log.
           switch (border.BorderTypes)
           {
              case BorderTypes.Top:
                 break;
              case BorderTypes.Left:
              case BorderTypes.Right:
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
           var playerThrowable = otherCollider2D.transform.GetComponent<BaseThrowableBehaviour>();
           // Another player throwable in the area is destroyed with HitTypes.IceFreeze.
           playerThrowable.DestroyWeapon(HitTypes.IceFreeze);
           break;
     }
  }

	public void OnTriggerExit2D(Collider2D otherCollider2D)
	{
	}

	public IEnumerator WaitAndFadeCoroutine(float time)
	{
		
		yield return new WaitForSeconds(time);
		// The freeze ends through the behaviour's DestroyWeapon. Unity stops the coroutine early
		// if the object is deactivated first.
		_iceFreezeBehaviour.DestroyWeapon(HitTypes.IceFreeze);
	}
}
