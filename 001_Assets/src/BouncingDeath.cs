/*
 * Launches a boomerang spell from the bottom spawn slider with no server round trip. It spends one
 * charge, spawns a pooled boomerang, configures it from the spell stats for the player's Boomerang
 * level, and reports the use. When OnlyOneCanBeActive is set, it listens to the boomerang's static
 * created and destroyed events and refuses a new cast while one is flying.
 */
using System;
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Logic;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Random = UnityEngine.Random;

public class BouncingDeath : SpellItem
{
	/// <summary>
	/// Set and cleared only by the boomerang events, which are subscribed only when
	/// OnlyOneCanBeActive is set.
	/// </summary>
	private bool _isSpellActive = false;

	public float BounceSpeed;

	public float NumberOfBounces;
	public bool OneShotKill;
	public bool LinearSpeed;
	public bool OnlyOneCanBeActive;

	private void OnEnable()
	{
		if (OnlyOneCanBeActive)
		{
			// The events are static, so any boomerang, including one launched from elsewhere,
			// toggles the flag.
			BoomerangBehaviour.BoomerangCreated += BoomerangBehaviour_BoomerangCreated;
			BoomerangBehaviour.BoomerangDestroyed += BoomerangBehaviour_BoomerangDestroyed;
		}

		SetSpellAmountLabel();
	}

	private void BoomerangBehaviour_BoomerangDestroyed()
	{
		_isSpellActive = false;
	}

	private void BoomerangBehaviour_BoomerangCreated()
	{
		_isSpellActive = true;
	}

	private void OnDisable()
	{
		if (OnlyOneCanBeActive)
		{
			BoomerangBehaviour.BoomerangCreated -= BoomerangBehaviour_BoomerangCreated;
			BoomerangBehaviour.BoomerangDestroyed -= BoomerangBehaviour_BoomerangDestroyed;
		}
	}

	public override void UseSpell()
	{
		// A blocked cast returns before base.UseSpell and reports nothing.
		if (_isSpellActive && OnlyOneCanBeActive)
		{
			return;
		}

		base.UseSpell();
		UseSpellWithoutRequest();

	}

	private void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
	{
		if (response.StatusCode == 0)
		{
			return;
		}

		if (response.StatusCode == 200)
		{
			if (PouSmash.Instance.GamePanelView.SpellAmountDict[SpellType] > 0)
			{
				PouSmash.Instance.GamePanelView.ActiveSpells.Add(PlayerSpellTypes.Boomerang);
				PouSmash.Instance.GamePanelView.SpellAmountDict[SpellType]--;
				var Boomerang = ObjectPoolManager.Spawn(Assets.Scripts.PouSmash.Instance.AssetBundleController.AssetManager.GetThrowableResource("Boomerang"),
					PouSmash.Instance.GamePanelView.transform,
					PouSmash.Instance.GamePanelView.transform.InverseTransformPoint(
						PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.handleRect.position));


				BoomerangBehaviour _boomerangBehaviour = Boomerang.GetComponent<BoomerangBehaviour>();

				_boomerangBehaviour.IsMovingWithLinearSpeed = LinearSpeed;
				_boomerangBehaviour.MoveSpeed = BounceSpeed;
				_boomerangBehaviour.AffectsCivilans = false;
				_boomerangBehaviour.NumberOfBounces = 4;
				_boomerangBehaviour.IsAlsoTargetingMissiles = true;
				SetSpellAmountLabel();


				_pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
				FireSpellIsUsedEvent(response.StatusCode == 200, PlayerSpellTypes.Boomerang, _pouSmash.UserData.UserSpells[SpellType].level,
					GamePanelView.CurrentGameType == GameTypes.Portal ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
			}
		}

		else
		{
			Debug.LogError("OnUseSpellRequestFinished FAILED !!!!! " + response.StatusCode);
		}
	}

	private void UseSpellWithoutRequest()
	{
		byte level = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.Boomerang].level;

		// effectModifier1 becomes the bounce count and effectModifier2 the move speed, both from
		// the stats row for the player's Boomerang level.
		float numberOfBounces = PouSmash.Instance.Spells[PlayerSpellTypes.Boomerang].SpellStats[level].effectModifier1;
		float bounceSpeed = PouSmash.Instance.Spells[PlayerSpellTypes.Boomerang].SpellStats[level].effectModifier2;

		if (CheckSpellAmountIsEnough())
		{
			DecreaseSpellAmount();
			SetSpellAmountLabel();

			var Boomerang = ObjectPoolManager.Spawn(Assets.Scripts.PouSmash.Instance.AssetBundleController.AssetManager.GetThrowableResource("Boomerang"),
				PouSmash.Instance.GamePanelView.EnemySpawnContainer,
				PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform.position);

			BoomerangBehaviour _boomerangBehaviour = Boomerang.GetComponent<BoomerangBehaviour>();
			// Textures are indexed from level 1, so level 3 uses BoomerangTextures[2]. The level
			// must be at least 1 and no greater than the array length.
			_boomerangBehaviour.BoomerangImage.sprite = _boomerangBehaviour.BoomerangTextures[level - 1];
			_boomerangBehaviour.transform.position = PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform.position;

			// The boomerang never affects civilians here and always targets missiles, whatever
			// this spell's inspector fields say.
			_boomerangBehaviour.IsMovingWithLinearSpeed = LinearSpeed;
			_boomerangBehaviour.MoveSpeed = bounceSpeed;
			_boomerangBehaviour.AffectsCivilans = false;
			_boomerangBehaviour.NumberOfBounces = numberOfBounces;
			_boomerangBehaviour.IsAlsoTargetingMissiles = true;

			Boomerang.SetActive(true);
			_pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
			// Portal games report 1000 in place of the level id. The flag is true here and false
			// in the branch below, where no charge is spent.
			FireSpellIsUsedEvent(true, PlayerSpellTypes.Boomerang, _pouSmash.UserData.UserSpells[SpellType].level,
				GamePanelView.CurrentGameType == GameTypes.Portal ? 1000 : _pouSmash.LevelController.CurrentLevel.id);

		}
		else
		{
			FireSpellIsUsedEvent(false, PlayerSpellTypes.Boomerang, _pouSmash.UserData.UserSpells[SpellType].level,
				GamePanelView.CurrentGameType == GameTypes.Portal ? 1000 : _pouSmash.LevelController.CurrentLevel.id);

		}

	}
}
