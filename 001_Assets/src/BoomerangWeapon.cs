/*
 * Handles the boomerang's trigger contacts during play. Enemies take a boomerang hit and use up
 * one bounce, enemy projectiles are destroyed when the boomerang also targets missiles, and border
 * contacts only log. The bounce count and settings come from a BoomerangBehaviour on the same
 * object.
 */
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;

public class BoomerangWeapon : CollidablePlayerWeapon
{
	private BoomerangBehaviour _boomerangBehaviour;

	private void OnEnable()
	{

		// Fetched again on each enable, so the component must sit on the same GameObject.
		_boomerangBehaviour = GetComponent<BoomerangBehaviour>();

	}


	public override void OnTriggerEnter2D(Collider2D otherCollider2D)
	{
		if (GamePanelView.CurrentGameState != GameStates.InGame)
		{
			return;
		}
		ICollidable objCollidable = otherCollider2D.transform.GetComponent<ICollidable>();

		if (objCollidable == null)
		{
			return;
		}

		var enemy = otherCollider2D.transform.GetComponent<CollidableEnemy>();

		switch (objCollidable.CollidableObjectType)
		{
			case CollidableObjectTypes.Enemy:
				StandardEnemyBehaviour enemyBehaviour = otherCollider2D.transform.GetComponent<StandardEnemyBehaviour>();
				// Friendly-flagged enemies are skipped unless AffectsCivilians is set, and a
				// skipped enemy costs no bounce.
				if (!AffectsCivilians && enemyBehaviour.IsActuallyFriend)
				{
					break;
				}
				else
				{
					PouSmash.Instance.GamePanelView.HitToEnemy(enemyBehaviour, HitTypes.Boomerang);
					// The count is a float: with 3 bounces, the third hit takes it to 0 and
					// recycles the boomerang.
					_boomerangBehaviour.NumberOfBounces--;
					if (_boomerangBehaviour.NumberOfBounces <= 0)
					{
						_boomerangBehaviour.DestroyBoomerang();
					}
				}
				break;


			case CollidableObjectTypes.Border:
				CollidableBorder border = otherCollider2D.transform.GetComponent<CollidableBorder>();

				// Every border case only logs; the boomerang keeps flying.
				switch (border.BorderTypes)
				{
					case BorderTypes.Top:
					case BorderTypes.Left:
					case BorderTypes.Right:
						Debug.LogError("BORDER PASSED:  " );
						break;
					case BorderTypes.Shield:
						break;
					case BorderTypes.Bottom:
						Debug.LogWarningFormat("Player weapon has reached bottom border, perhaps something has gone wrong?");
						break;

					default:
						Debug.LogError("ALL BORDERS HAVE PASSED!!!!    " + gameObject.name);
						break;
				}

				break;

			case CollidableObjectTypes.Throwable:

				BaseThrowableBehaviour weapon = otherCollider2D.transform.GetComponent<BaseThrowableBehaviour>();
				// Without this flag, touching a projectile has no effect.
				if (_boomerangBehaviour.IsAlsoTargetingMissiles)
				{
					weapon.DestroyWeapon(HitTypes.Normal);
				}

				break;

		}
	}
}
