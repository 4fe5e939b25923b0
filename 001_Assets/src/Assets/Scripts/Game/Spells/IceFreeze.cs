/*
 * Casts a freeze when a charge is available. It spawns entry 15 of the object pool under the enemy
 * spawn container, at the bottom spawn slider's position. It gives the spawned IceFreezeBehaviour
 * the freeze distance and duration from the stats for the user's level, then spends a charge and
 * fires a successful used event. A coroutine keeps _isSpellActive true for
 * IceFreezeAnimationWaitTime seconds. During that time UseSpell returns early, so a second freeze
 * cannot start inside the first one's window. With no charges, only a failed used event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using PouSmashLibrary.Data.Spell;
using UnityEngine;

namespace Assets.Scripts.Game.Spells
{
   public class IceFreeze : SpellItem
   {
      public GameObject IceEffect;
      public PlayerSpell IceFreezeSpell = new PlayerSpell();
      [SerializeField]
      public List<float> AffectRadii;

      public bool AffectsCivilians;
      public float IceFreezeAnimationWaitTime;
      /// <summary>
      /// This counter only goes up, and OnEnable does not reset it.
      /// </summary>
      private int _numberOfSpellUsedOnLevel;
      private bool _isSpellActive;
      private float _value;

      private void OnEnable()
      {
         SetSpellAmountLabel();
         // Clearing the flag on enable matters: Unity stops this component's coroutines when the
         // object is deactivated, and without this reset the flag could stay stuck at true.
         _isSpellActive = false;

      }

      public override void UseSpell()
      {
         if (_isSpellActive)
         {
            return;
         }
         
         base.UseSpell();
         UseSpellWithoutRequest();
      }

      private void OnUseSpellRequestFinished(BestHTTP.HTTPRequest originalrequest, BestHTTP.HTTPResponse response)
      {
         
      }
      
      public void UseSpellWithoutRequest()
      {
         if (CheckSpellAmountIsEnough())
         {
            var level = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.IceFreeze].level;

            // This value and duration both come from effectModifier2, so the cast lock lasts
            // exactly as long as the spawned object's FreezeDuration.
            IceFreezeAnimationWaitTime = (float) _pouSmash.Spells[PlayerSpellTypes.IceFreeze].SpellStats[level].effectModifier2;
            var distance = PouSmash.Instance.Spells[PlayerSpellTypes.IceFreeze].SpellStats[level].effectModifier1;
            var duration = PouSmash.Instance.Spells[PlayerSpellTypes.IceFreeze].SpellStats[level].effectModifier2;
            // The slider's world position is converted into the container's local space before it
            // is passed as the spawn position.
            GameObject iceFreeze = ObjectPoolManager.Spawn(ObjectPoolManager.Instance.PoolList[15].ItemPrefab, PouSmash.Instance.GamePanelView.EnemySpawnContainer.transform, PouSmash.Instance.GamePanelView.EnemySpawnContainer.transform.InverseTransformPoint(PouSmash.Instance.GamePanelView.BottomRandomSpawnSlider.transform.position));
            IceFreezeBehaviour behaviour = iceFreeze.GetComponent<IceFreezeBehaviour>();
            Debug.LogError("EFFECT TIME: " + duration);
            behaviour.FreezeDuration = (float) duration;
            behaviour.FreezeDistance = (float) distance;
            behaviour.IsMoving = false;
            StartCoroutine(IceFreezeCoroutine((float) duration));
            // The freeze object's fields are set before SetActive(true), so its enable handlers
            // can already read them.
            iceFreeze.SetActive(true);
            DecreaseSpellAmount();
            SetSpellAmountLabel();
            _numberOfSpellUsedOnLevel++;
            _pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;
            FireSpellIsUsedEvent(true, PlayerSpellTypes.IceFreeze, _pouSmash.UserData.UserSpells[SpellType].level, GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.DailySurvival ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
         }
         else
         {
            FireSpellIsUsedEvent(false, PlayerSpellTypes.IceFreeze, _pouSmash.UserData.UserSpells[SpellType].level, GamePanelView.CurrentGameType == PouSmashLibrary.Data.Helpers.Enums.GameTypes.DailySurvival ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
         }
      }

      /// <summary>
      /// The lock uses IceFreezeAnimationWaitTime rather than the time argument. Both hold the same
      /// effectModifier2 value when the coroutine is started from UseSpellWithoutRequest.
      /// </summary>
      public IEnumerator IceFreezeCoroutine(float time)
      {
         _isSpellActive = true;
         yield return new WaitForSeconds(IceFreezeAnimationWaitTime);
         _isSpellActive = false;
      }
   }
}
