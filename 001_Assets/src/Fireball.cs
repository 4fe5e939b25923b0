/*
 * Casts a volley of fireballs once the server confirms the use. Each fireball is spawned at a
 * random point along the bottom spawn slider, set moving, tagged as a fireball and added to the
 * panel's throwable list, with a pause between shots. Count, speed and delay come from shared
 * TempConstants, which Initialize fills from the inspector fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Logic;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Random = UnityEngine.Random;

public class Fireball : SpellItem
{
	public GameObject FireballPrefab;

	private Coroutine _currentCoroutine;

	private bool _isSpellActive;

	public int NumberOfFireballs;

	public float TimeBetweenFireballs;
	public float FireballSpeed;

	public bool AffectsCivilians;

	/// <summary>
	/// Last slider value used, in the 0 to 1 range; Initialize resets it to 0.
	/// </summary>
	private float lastFireballSpawnLocation = 0f;

	private void OnEnable()
	{
		SetSpellAmountLabel();
	}

	private void OnDisable()
	{

		if (_currentCoroutine != null)
		{
			// Stops a volley still in progress when this spell item is disabled.
			MELRETRACoroutineController.StopChildCoroutine(_currentCoroutine);
		}
	}

	public override void Initialize()
	{
		lastFireballSpawnLocation = 0f;
		if (FireballSpeed <= 0)
		{
			FireballSpeed = TempConstants.DEFAULT_PROJECTILE_SPEED;
		}
		else
		{
			// Positive inspector values are copied into the TempConstants that the coroutine
			// reads.
			TempConstants.FIREBALL_SPEED = FireballSpeed;
		}
		if (NumberOfFireballs <= 0)
		{
			SetNumberOfFireballs(3);
		}
		else
		{
			TempConstants.NUMBER_OF_FIREBALLS = NumberOfFireballs;
		}

		if (TimeBetweenFireballs <= 0)
		{
			SetTimeBetweenFireballs(0.5f);
		}
		else
		{
			TempConstants.TIME_BETWEEN_FIREBALLS = TimeBetweenFireballs;

		}
	}

	public override void UseSpell()
	{
		SendUseSpellRequest(OnUseSpellRequestFinished);
	}

	private void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
	{
		if (response.StatusCode == 0)
		{
			return;
		}

		if (response.StatusCode == 200)
		{
			Debug.LogError(SpellType + "OnUseSpellRequestFinished SUCCESSFUL!!!");
			// With a zero charge count, a successful response does nothing.
			if (PouSmash.Instance.GamePanelView.SpellAmountDict[SpellType] > 0)
			{
				DecreaseSpellAmount();
				SetSpellAmountLabel();
				_currentCoroutine = MELRETRACoroutineController.StartChildCoroutine(FireBallCoroutine());
				_pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
			}
		}

		else
		{

			Debug.LogError("OnUseSpellRequestFinished FAILED !!!!!");
		}
	}

	public IEnumerator FireBallCoroutine()
	{
		for (int i = 0; i < TempConstants.NUMBER_OF_FIREBALLS; i++)
		{
			// The slider value is moved first so that its handle marks the spawn point, which is
			// then converted into the panel's local space.
			PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.value = GetRandomSpawnPoint(lastFireballSpawnLocation);
			var Fireball = ObjectPoolManager.Spawn(FireballPrefab, PouSmash.Instance.GamePanelView.transform,
				PouSmash.Instance.GamePanelView.transform.InverseTransformPoint(
					PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.handleRect.position));

			BaseThrowableBehaviour _fireballBehaviour = Fireball.GetComponent<BaseThrowableBehaviour>();
			CollidablePlayerWeapon _playerWeapon = Fireball.GetComponent<CollidablePlayerWeapon>();
			_playerWeapon.AffectsCivilians = AffectsCivilians;
			_fireballBehaviour.SetWeaponFeatures(20, TempConstants.FIREBALL_SPEED);
			_fireballBehaviour.IsMoving = true;
			// This tag makes BoomerangBehaviour leave the shot out of its missile targets.
			_fireballBehaviour.DirectionType = DirectionTypes.Fireball;

			PouSmash.Instance.GamePanelView.SpawnedThrowables.Add(_fireballBehaviour);
			yield return new WaitForSeconds(TempConstants.TIME_BETWEEN_FIREBALLS);
		}
	}

	public void SetNumberOfFireballs(int spellLevel)
	{
		// The count is the argument times three, so 2 gives 6.
		NumberOfFireballs = spellLevel * 3;
	}

	public void SetTimeBetweenFireballs(float time)
	{
		TimeBetweenFireballs = time;
	}

	public float GetRandomSpawnPoint(float lastSpawnPosition)
	{
		float randomValue;
		float magnitude;
		do
		{
			randomValue = Random.Range(0f, 1f);
			// A value is accepted only if it lies at least 0.5 from the last one. After 0.3, only
			// 0.8 to 1 passes. After 0.9, only 0 to 0.4 passes, so shots alternate sides.
			magnitude = Mathf.Abs(randomValue - lastSpawnPosition);
		} while (magnitude < 0.5f);
		
		lastFireballSpawnLocation = randomValue;
		return randomValue;
	}
}
