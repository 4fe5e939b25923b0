/*
 * Steers a pooled boomerang toward the nearest target on each physics step, spinning its sprite,
 * and recycles it when no target remains or play stops. Targets are enemies and, when
 * IsAlsoTargetingMissiles is set, hostile projectiles. When the current target dies or is
 * destroyed, a new one is picked after the fixed update. Static created and destroyed events let
 * other code track whether a boomerang exists, and DestroyBoomerang keeps the panel's throwable
 * and active-spell lists in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using I2.Loc;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

public class BoomerangBehaviour : BaseThrowableBehaviour
{
	/// <summary>
	/// Decremented by the weapon on each enemy hit; the boomerang is recycled once it reaches zero
	/// or below.
	/// </summary>
	public float NumberOfBounces;
	public float RotateSpeed;
	public float MoveSpeed;
	public bool AffectsCivilans;
	[HideInInspector] public bool KillsFromOtherSourcesDepleteBounces;

	public Transform BoomerangObject;
	public PolygonCollider2D BoomerangCollider;

	public Transform CurrentTarget;
	public String CurrentTargetName;

	public Vector3 OffsetPos;

	public bool IsMovingWithLinearSpeed;
	public bool IsClearingAllTheEnemiesOnScreen;
	public bool IsAlsoTargetingMissiles;
	public bool IsRotating;
	public Sprite[] BoomerangTextures;
	public SpriteRenderer BoomerangImage;

	private Vector3 targetPos = Vector2.zero;

	public static event Action BoomerangDestroyed;
	public static event Action BoomerangCreated;

	public override void OnEnable()
	{
		base.OnEnable();

		FireBoomerangCreated();
		// OnDisable removes these handlers, so IsAlsoTargetingMissiles must have the same value
		// then as now for the projectile handler to be removed too.
		BaseEnemyBehaviour.EnemyDeathStarted += EnemyDeathStarted;
		if (IsAlsoTargetingMissiles)
		{
			BaseThrowableBehaviour.ProjectileDestroyed += ProjectileDestroyed;
			CurrentTarget = GetClosestEnemyOnScreen(IsAlsoTargetingMissiles);
		}
		else
		{
			CurrentTarget = GetClosestEnemyOnScreen(IsAlsoTargetingMissiles);
		}

		// With nothing to chase, or outside play, the boomerang is recycled at once.
		if (CurrentTarget == null || GamePanelView.CurrentGameState != GameStates.InGame)
		{
			CurrentTarget = null;
			DestroyBoomerang();
		}
	}

	public void ProjectileDestroyed(BaseThrowableBehaviour throwableBehaviour)
	{
		// Reacts only when the destroyed projectile is the current target, and defers retargeting
		// through the coroutine controller until after the fixed update.
		if (CurrentTarget == throwableBehaviour.transform)
		{
			MELRETRACoroutineController.DoAfterFixedUpdate(() =>
			{
				CurrentTarget = GetClosestEnemyOnScreen(IsAlsoTargetingMissiles);

				if (CurrentTarget == null)
				{
					DestroyBoomerang();
					Debug.LogError("Could not find enemy, destroying boomerang!!");
				}

			});

		}
	}

	private void EnemyDeathStarted(StandardEnemyBehaviour enemyBehaviour)
	{
		// Same deferred retargeting as ProjectileDestroyed, triggered when the targeted enemy
		// starts dying.
		if (CurrentTarget == enemyBehaviour.transform)
		{
			MELRETRACoroutineController.DoAfterFixedUpdate(() =>
			{
				CurrentTarget = GetClosestEnemyOnScreen(IsAlsoTargetingMissiles);

				if (CurrentTarget == null)
				{
					DestroyBoomerang();
					Debug.LogError("Could not find enemy, destroying boomerang!!");
				}
			});
		}
	}

	public void DestroyBoomerang()
	{
		if (PouSmash.Instance.GamePanelView.SpawnedThrowables.Contains(this))
		{
			PouSmash.Instance.GamePanelView.SpawnedThrowables.Remove(this);
		}

		CurrentTarget = null;
		// The destroyed event fires before recycling, so listeners such as BouncingDeath clear
		// their active flag, and the Boomerang entry is then dropped from ActiveSpells.
		FireBoomerangDestroyed();
		ObjectPoolManager.Recycle(this.gameObject);
		PouSmash.Instance.GamePanelView.ActiveSpells.Remove(PlayerSpellTypes.Boomerang);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawCube(targetPos, Vector3.one * 0.2f); //your target point
	}

	private void OnDisable()
	{

		BaseEnemyBehaviour.EnemyDeathStarted -= EnemyDeathStarted;
		if (IsAlsoTargetingMissiles)
		{
			BaseThrowableBehaviour.ProjectileDestroyed -= ProjectileDestroyed;
		}
	}


	private void FixedUpdate()
	{
		if (IsRotating)
		{
			// Only the BoomerangObject child spins, by RotateSpeed degrees per fixed step, apart
			// from the travel heading.
			BoomerangObject.Rotate(0, 0, RotateSpeed);
		}

		if (GamePanelView.CurrentGameState != GameStates.InGame)
		{
			DestroyBoomerang();
			return;
		}

		Move();
	}

	public override void Move()
	{
		if (CurrentTarget == null)
		{
			// The nearest target is aimed at for this step only and is not stored, so the search
			// repeats on every step until CurrentTarget is set.
			Transform closestTarget = GetClosestEnemyOnScreen(IsAlsoTargetingMissiles);
			if (closestTarget == null)
			{
				DestroyBoomerang();
				return;
			}
			targetPos = closestTarget.position;
		}

		else
		{
			if (CurrentTarget.GetComponent<MapinguariSpawnEnemyBehaviour>() != null || CurrentTarget.GetComponent<KangarooSpawnEnemyBehaviour>() != null)
			{
				// Enemies with these spawn behaviours are aimed at through their child at index 1
				// instead of their own position.
				targetPos = CurrentTarget.transform.GetChild(1).transform.position;
			}
			else
			{
				targetPos = CurrentTarget.transform.position;
			}
		}

		if (IsMovingWithLinearSpeed)
		{
			// Linear mode covers a fixed distance per step: at MoveSpeed 5 and the default 0.02 s
			// step, 0.1 units.
			transform.position = Vector2.MoveTowards(transform.position, targetPos, Time.fixedDeltaTime * MoveSpeed);

			Vector3 toTarget = targetPos - this.transform.position;
			// Atan2 measures the heading from the +x axis, and subtracting 90 degrees points local
			// +y at the target. The Slerp factor 100 × 0.02 = 2 is clamped to 1, so the facing
			// snaps.
			float angle = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg - 90;
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), (100) * Time.fixedDeltaTime);
		}
		else
		{
			Vector3 toTarget = targetPos - this.transform.position;
			float angle = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg - 90;
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), (100f) * Time.fixedDeltaTime);
			// MoveSpeed plays no part here: each step covers a fraction of the remaining offset,
			// so with unit scale and a 0.02 s step a target 10 units away is closed by 0.2 units,
			// and the boomerang slows as it nears.
			transform.Translate(transform.InverseTransformPoint(targetPos) * Time.fixedDeltaTime);

			Debug.LogError(transform.position + "    " + MoveSpeed);
		}
	}



	/// <summary>
	/// Distance is measured from the bottom border by default, or from the boomerang when
	/// useDistanceFromBase is false; every call here uses the default. The winner's name goes into
	/// CurrentTargetName, and null comes back when nothing qualifies.
	/// </summary>
	private Transform GetClosestEnemyOnScreen(bool isAlsoTargetingMissiles, bool useDistanceFromBase = true)
	{
		List<StandardEnemyBehaviour> allEnemies = PouSmash.Instance.GamePanelView.CollectAllEnemiesCurrentlyOnLevel();
		Transform bestTargetEnemyTransform = null;
		Transform bestTargetThrowableTransform = null;
		float closestEnemyDistance = float.MaxValue;
		foreach (StandardEnemyBehaviour enemyBehaviour in allEnemies)
		{

			if (enemyBehaviour != null)
			{

				float distanceToTarget = Vector2.Distance(useDistanceFromBase ? (Vector2) PouSmash.Instance.GamePanelView.BottomBorder.transform.position : (Vector2) gameObject.transform.position, enemyBehaviour.transform.position);
				if (distanceToTarget < closestEnemyDistance)
				{
					closestEnemyDistance = distanceToTarget;
					bestTargetEnemyTransform = enemyBehaviour.transform;
				}
			}

		}

		if (isAlsoTargetingMissiles)
		{

			closestEnemyDistance = float.MaxValue;
			List<BaseThrowableBehaviour> allThrowables =
				PouSmash.Instance.GamePanelView.SpawnedThrowables.ToList();
			// Fireballs are left out because Fireball tags the player's own shots with that
			// direction type, and the boomerang removes itself so it never chases itself.
			allThrowables.RemoveAll(x => x.DirectionType ==
			                             PouSmashLibrary.Data.Helpers.Enums.DirectionTypes.Fireball);
			if (allThrowables.Contains(this))
			{
				allThrowables.Remove(this);
			}

			foreach (BaseThrowableBehaviour throwable in allThrowables)
			{
				if (throwable != null && !throwable.IsDestroyed)
				{

					float distanceToTarget = Vector2.Distance(useDistanceFromBase ? (Vector2) PouSmash.Instance.GamePanelView.BottomBorder.transform.position : (Vector2) gameObject.transform.position, throwable.transform.position);
					if (distanceToTarget < closestEnemyDistance)
					{
						closestEnemyDistance = distanceToTarget;
						bestTargetThrowableTransform = throwable.transform;
					}
				}
			}

		}

		if (bestTargetThrowableTransform != null && bestTargetEnemyTransform != null)
		{
			// The enemy wins ties: with both at 4 units, the enemy is returned.
			if (Vector2.Distance(useDistanceFromBase ? (Vector2) PouSmash.Instance.GamePanelView.BottomBorder.transform.position : (Vector2) gameObject.transform.position, bestTargetEnemyTransform.position) <= Vector2.Distance(useDistanceFromBase ? (Vector2) PouSmash.Instance.GamePanelView.BottomBorder.transform.position : (Vector2) gameObject.transform.position, bestTargetThrowableTransform.position))
			{
				CurrentTargetName = bestTargetEnemyTransform.name;
				return bestTargetEnemyTransform;
			}
			else
			{
				// If the throwable is marked destroyed by now, null is returned even though an
				// enemy was found.
				if (bestTargetThrowableTransform.GetComponent<BaseThrowableBehaviour>().IsDestroyed)
				{
					return null;
				}

				CurrentTargetName = bestTargetThrowableTransform.name;
				return bestTargetThrowableTransform;
			}
		}
		else if (bestTargetEnemyTransform != null)
		{
			CurrentTargetName = bestTargetEnemyTransform.name;
			return bestTargetEnemyTransform.transform;
		}
		else if (bestTargetThrowableTransform != null)
		{
			if (bestTargetThrowableTransform.GetComponent<BaseThrowableBehaviour>().IsDestroyed)
			{
				return null;
			}

			CurrentTargetName = bestTargetThrowableTransform.name;
			return bestTargetThrowableTransform.transform;
		}

		return null;
	}



	public void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1, 0, 0);
		Gizmos.DrawCube(targetPos, Vector3.one);

		Gizmos.color = new Color(0, 1, 0);
		Gizmos.DrawCube(transform.InverseTransformPoint(targetPos), Vector3.one);
	}

	public static void FireBoomerangCreated()
	{
		BoomerangCreated?.Invoke();
	}

	public static void FireBoomerangDestroyed()
	{
		BoomerangDestroyed?.Invoke();
	}
}
