/*
 * Each drop adds itself to the game panel's SpawnedDroppables list when enabled and starts a
 * timer. While the game is in play and not paused, a touch that begins on the drop's collider
 * calls Collect. Collect gives chi or one spell, depending on the drop type, and plays the sound.
 * Both Collect and the timer take the drop off the list and hand it back to ObjectPoolManager.
 */
using System;
using System.Collections;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Behaviours
{
    /// <summary>
    /// A loot drop (ChiDrop, HealDrop, BombDrop, BoomerangDrop...): tapped before it goes away, it gives its chi or one of its spell.
    /// </summary>
    public class BaseDroppableBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Chooses the reward through GetSpellType; a type with no spell mapping gives ChiAmount
        /// chi instead.
        /// </summary>
        public DroppableTypes DroppableType;
        public int ChiAmount = 10;
        public float StayTime = 3f;

        private Collider2D _collider;

        private PouSmash _pouSmash => PouSmash.Instance;

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
        }

        private void OnEnable()
        {
            // Pooled drops are enabled again and again, so this check keeps one list entry per
            // drop.
            if (!_pouSmash.GamePanelView.SpawnedDroppables.Contains(this))
            {
                _pouSmash.GamePanelView.SpawnedDroppables.Add(this);
            }

            StartCoroutine(StayCoroutine());
        }

        private void Update()
        {
            if (GamePanelView.CurrentGameState != GameStates.InGame || _pouSmash.GamePanelView.IsGamePaused)
            {
                return;
            }

            foreach (var touch in Input.touches)
            {
                // A zero radius asks only for colliders at the touch point; the drop counts as
                // touched when its own collider is among them.
                if (touch.phase == TouchPhase.Began
                    && Array.IndexOf(Physics2D.OverlapCircleAll(Camera.main.ScreenToWorldPoint(touch.position), 0f), _collider) >= 0)
                {
                    Collect();
                    // Stops after the first collecting touch, because Collect has already recycled
                    // this drop.
                    return;
                }
            }
        }

        public void Collect()
        {
            var spellType = GetSpellType(DroppableType);

            if (spellType == PlayerSpellTypes.None)
            {
                _pouSmash.ChiEnergyController.IncreaseChiEnergy(ChiAmount, false, false, true);
            }
            else
            {
                _pouSmash.UserData.AddSpell(spellType, 1);

                // Every slot refreshes its count so the added spell shows at once.
                foreach (var spellSlot in _pouSmash.CommonUiController.SpellSlots)
                {
                    spellSlot.UpdateSpellAmount();
                }
            }

            _pouSmash.AudioController.PlayDroppableAudio(spellType);
            _pouSmash.GamePanelView.SpawnedDroppables.Remove(this);
            ObjectPoolManager.Recycle(gameObject);
        }

        private static PlayerSpellTypes GetSpellType(DroppableTypes droppableType)
        {
            switch (droppableType)
            {
                case DroppableTypes.Heal:
                    return PlayerSpellTypes.HealPlayer;
                case DroppableTypes.Bomb:
                    return PlayerSpellTypes.Bomb;
                case DroppableTypes.IceFreeze:
                    return PlayerSpellTypes.IceFreeze;
                case DroppableTypes.Boomerang:
                    return PlayerSpellTypes.BouncingDeath;
                // Chi drops and any other unmapped type end up here, which makes Collect give chi.
                default:
                    return PlayerSpellTypes.None;
            }
        }

        private IEnumerator StayCoroutine()
        {
            yield return new WaitForSeconds(StayTime);

            _pouSmash.GamePanelView.SpawnedDroppables.Remove(this);
            ObjectPoolManager.Recycle(gameObject);
        }
    }
}
