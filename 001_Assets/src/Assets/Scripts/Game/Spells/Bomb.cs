/*
 * Bomb spell that damages every hostile enemy and destroys thrown weapons within a circle centred
 * just below the game panel's bottom border. UseSpell checks the remaining spell amount, runs the
 * base spell logic, then applies the effect at once through UseSpellWithoutRequest. That method
 * spawns the explosion effect, decreases the spell amount, gathers colliders within the radius
 * taken from the current level's spell stats and raises the spell used event.
 * OnUseSpellRequestFinished applies a similar effect as an HTTP response callback and reports
 * success from the status code.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Logic;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using BestHTTP;
using Assets.Plugins.Raldadex;
using Facebook.Unity;
using PouSmashLibrary.Data;
using PouSmashLibrary.Data.Helpers.Enums;
using PouSmashLibrary.Data.Spell;
using SRF;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Game.Spells
{
    public class Bomb : SpellItem
    {
		public PlayerSpell BombSpell = new PlayerSpell();
		public GameObject Explosion;
		public bool AffectsCivilians;
		/// <summary>
		/// Seconds, in scaled time, that BombCoroutine keeps the Explosion object active.
		/// </summary>
		public float BombAnimationWaitTime; 
		/// <summary>
		/// Incremented only in UseSpellWithoutRequest and never reset in this class.
		/// </summary>
		private int _numberOfSpellUsedOnLevel;

		[SerializeField] public List<float> AffectRadii;
		/// <summary>
		/// How far below the bottom border's position the effect circle is centred, in world units.
		/// </summary>
		public float BottomBorderOffset;
		private float _a;
		
		/// <summary>
		/// Read only by OnDrawGizmos; the gameplay radius comes from the spell stats.
		/// </summary>
		public float Radious = 5f;

		#region Unity Methods

		/// <summary>
		/// Refreshes the remaining-amount label each time the spell is enabled.
		/// </summary>
		void OnEnable()
		{
			SetSpellAmountLabel();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// When the amount is short, this returns without raising any event. UseSpellWithoutRequest
		/// checks the amount again, so its failure branch is reached only when it is called
		/// directly.
		/// </summary>
		public override void UseSpell()
		{
			if (!CheckSpellAmountIsEnough())
				return;
		
			base.UseSpell();
			UseSpellWithoutRequest();
        }
		

		/// <summary>
		/// On status 200 with enough amount left, this plays the effect through BombCoroutine,
		/// decreases the amount, hits non-friendly enemies and records lastUsedTime. Thrown weapons
		/// are not touched here. The used event fires on every call, with success equal to status
		/// 200.
		/// </summary>
		void OnUseSpellRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
		{

			if (response.StatusCode == 200)
			{
				Debug.LogError("OnUseSpellRequestFinished SUCCESSFUL!!!");
				if (CheckSpellAmountIsEnough())
				{
					byte currentSpellLevel = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.Bomb].level;

					// The level's effectModifier1 is the hit radius.
					float radius = (float)PouSmash.Instance.Spells[PlayerSpellTypes.Bomb].SpellStats[currentSpellLevel].effectModifier1;
				
					MELRETRACoroutineController.StartChildCoroutine(BombCoroutine(currentSpellLevel));


					DecreaseSpellAmount();

					SetSpellAmountLabel();
				    Vector3 center = new Vector3(PouSmash.Instance.GamePanelView.BottomBorder.transform.position.x, PouSmash.Instance.GamePanelView.BottomBorder.transform.position.y - BottomBorderOffset, PouSmash.Instance.GamePanelView.BottomBorder.transform.position.z);

	                // The fixed bitmask limits the query to the layers set in it.
	                Collider2D[] hitColliders = Physics2D.OverlapCircleAll(center, radius, 0b100000000000);

				    foreach (var item in hitColliders)
				    {
				        var enemy = item.gameObject.GetComponent<StandardEnemyBehaviour>();

				        if (enemy != null && !enemy.IsActuallyFriend)
				        {
				            PouSmash.Instance.GamePanelView.HitToEnemy(enemy, HitTypes.Magic);
				        }
				    }
	                
					_pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
				}
			}
			else
			{
				Debug.LogError("OnUseSpellRequestFinished FAILED !!!!!");
			}

			// In survival mode the fixed value 1000 is passed as the level id; otherwise the
			// current level's id is passed.
			FireSpellIsUsedEvent(response.StatusCode == 200, PlayerSpellTypes.Bomb, _pouSmash.UserData.UserSpells[SpellType].level,
				GamePanelView.CurrentGameType==GameTypes.SurvivalMode? 1000 : _pouSmash.LevelController.CurrentLevel.id);
		}

		/// <summary>
		/// Applies the bomb at once with no server request and reports the outcome through the
		/// spell used event.
		/// </summary>
		public void UseSpellWithoutRequest()
		{
			if (CheckSpellAmountIsEnough())
			{
				var currentSpellLevel = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.Bomb].level;

				float radius = (float)PouSmash.Instance.Spells[PlayerSpellTypes.Bomb].SpellStats[currentSpellLevel].effectModifier1;
				// The effect is a pooled copy of Explosion parented to the game panel; the spell
				// level selects its animation.
				var explosion = ObjectPoolManager.Spawn(Explosion, PouSmash.Instance.GamePanelView.gameObject.transform);
				explosion.SetActive(true);
				explosion.GetComponent<SpellEffectBehaviour>().ChangeAnimationEffect(currentSpellLevel);

				
				DecreaseSpellAmount();

				SetSpellAmountLabel();

                _numberOfSpellUsedOnLevel++;

                Vector3 center = new Vector3(PouSmash.Instance.GamePanelView.BottomBorder.transform.position.x, PouSmash.Instance.GamePanelView.BottomBorder.transform.position.y - BottomBorderOffset, PouSmash.Instance.GamePanelView.BottomBorder.transform.position.z);

                Collider2D[] hitColliders = Physics2D.OverlapCircleAll(center, radius, 0b100000000000);
			    foreach (var item in hitColliders)
			    {
			        var enemy = item.gameObject.GetComponent<StandardEnemyBehaviour>();
			        var throwItem = item.gameObject.GetComponent<BaseThrowableBehaviour>();

                    // The enemy check comes first, so a collider whose enemy component is friendly
                    // falls through to the throwable check.
                    if (enemy != null && !enemy.IsActuallyFriend)
			        {
			            PouSmash.Instance.GamePanelView.HitToEnemy(enemy, HitTypes.Magic);
			        }
			        else if (throwItem != null)
			        {
                        throwItem.DestroyWeapon(HitTypes.Magic);
                    }
			    }

				// Recorded in UTC after the hits are applied.
				_pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;

              

                FireSpellIsUsedEvent(true, PlayerSpellTypes.Bomb, _pouSmash.UserData.UserSpells[SpellType].level, GamePanelView.CurrentGameType == GameTypes.SurvivalMode ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
			}
			else
			{
				Debug.LogError("Active View: " + Nav.Popup.ActivePopupView);
				// Reports failure with the same level and level-id arguments as the success path.
				FireSpellIsUsedEvent(false, PlayerSpellTypes.Bomb, _pouSmash.UserData.UserSpells[SpellType].level, GamePanelView.CurrentGameType == GameTypes.SurvivalMode ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
			}
		}
		/// <summary>
		/// Shows the Explosion object itself, not a pooled copy, for BombAnimationWaitTime seconds,
		/// with its animation set by spellLevel, then hides it.
		/// </summary>
		public IEnumerator BombCoroutine(int spellLevel)
		{
			Explosion.SetActive(true);
			Explosion.GetComponent<SpellEffectBehaviour>().ChangeAnimationEffect(spellLevel);
            yield return new WaitForSeconds(BombAnimationWaitTime);
            Explosion.SetActive(false);
		}

		/// <summary>
		/// Editor gizmo centred on the same point as the gameplay circle. Its size is the fixed
		/// Radious field, so it can differ from the level's actual hit radius.
		/// </summary>
		public void OnDrawGizmos()
		{
                Vector3 center = new Vector3(PouSmash.Instance.GamePanelView.BottomBorder.transform.position.x, PouSmash.Instance.GamePanelView.BottomBorder.transform.position.y - BottomBorderOffset, PouSmash.Instance.GamePanelView.BottomBorder.transform.position.z);

                Gizmos.color = new Color(0.8f, 0f, 0f);

                Gizmos.DrawWireSphere(center, Radious);
		}
		#endregion

	}
}
