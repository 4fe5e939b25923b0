/*
 * Each frame, while smashing is unblocked and the game is in play and not paused, every touch that
 * begins becomes a world point and is smashed. Smash gathers the living enemies under that point
 * and hits each one through GamePanelView.HitToEnemy. It adds the non-friend kills to the combo
 * and resets the combo when a touch finds no enemy. Two or more kills are announced with text,
 * audio and the DoubleKill or TripleKill event. Level and survival starts reset the combo.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Controllers
{
    /// <summary>
    /// Turns a touch on an enemy into a smash while smashing is allowed, and counts combos and multi-kills.
    /// </summary>
    public class SmashController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake is the one reached through this field.
        /// </summary>
        public static SmashController Instance;

        // Enemy type ids of the enemies killed by one touch
        public static event Action<List<int>> DoubleKill;
        public static event Action<List<int>> TripleKill;

        public float SmashRadius; // 0: the touch point itself
        public float MultiKillTextTime = 1f;
        public int ComboTextThreshold = 10;

        // Kills in a row without a touch that hits nothing
        public int ComboCount { get; private set; }

        // True while the enemies of one touch that holds several of them are smashed
        public bool KilledMoreThanOneEnemiesInOnce { get; private set; }

        /// <summary>
        /// Starts blocked, so no touch smashes until SetSmashStatus(false) is called.
        /// </summary>
        private bool _isSmashBlocked = true;

        private PouSmash _pouSmash => PouSmash.Instance;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // The static events are unsubscribed in OnDisable, so a disabled controller is not
            // called.
            LevelController.LevelStarted += LevelController_LevelStarted;
            LevelController.SurvivalStarted += LevelController_SurvivalStarted;
        }

        private void OnDisable()
        {
            LevelController.LevelStarted -= LevelController_LevelStarted;
            LevelController.SurvivalStarted -= LevelController_SurvivalStarted;
        }

        private void Update()
        {
            if (_isSmashBlocked || GamePanelView.CurrentGameState != GameStates.InGame || _pouSmash.GamePanelView.IsGamePaused)
            {
                return;
            }

            foreach (var touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    Smash(Camera.main.ScreenToWorldPoint(touch.position));
                }
            }
        }

        public void SetSmashStatus(bool isBlocked)
        {
            _isSmashBlocked = isBlocked;
        }

        private void Smash(Vector2 point)
        {
            var enemies = new List<StandardEnemyBehaviour>();

            foreach (var hitCollider in Physics2D.OverlapCircleAll(point, SmashRadius))
            {
                var enemy = hitCollider.GetComponent<StandardEnemyBehaviour>();

                // An enemy with several colliders under the point is kept only once, and dead
                // enemies are skipped.
                if (enemy != null && !enemy.IsDead && !enemies.Contains(enemy))
                {
                    enemies.Add(enemy);
                }
            }

            if (enemies.Count == 0)
            {
                SetComboCount(0);
                return;
            }

            var killedEnemyTypes = new List<int>();
            KilledMoreThanOneEnemiesInOnce = enemies.Count > 1;

            foreach (var enemy in enemies)
            {
                // Uses the combo from before this touch, so the flag reaches the threshold only
                // through earlier touches.
                enemy.ComboHappened = ComboCount >= ComboTextThreshold;

                // A friend is still hit but not counted as a kill, and neither is a hit that
                // HitToEnemy reports as false.
                if (_pouSmash.GamePanelView.HitToEnemy(enemy, HitTypes.Smash) && !enemy.IsActuallyFriend)
                {
                    killedEnemyTypes.Add((int)enemy.EnemyType);
                }
            }

            KilledMoreThanOneEnemiesInOnce = false;
            // Example: a combo of 9 and a touch that kills 2 give 11, shown as x11; a touch that
            // hits but kills none leaves the combo unchanged.
            SetComboCount(ComboCount + killedEnemyTypes.Count);

            // The counted kills decide: exactly 2 is a double kill and 3 or more a triple, so 4
            // kills also raise TripleKill; one kill announces nothing.
            if (killedEnemyTypes.Count == 2)
            {
                ShowMultiKill(ComboTypes.DoubleKill, _pouSmash.GamePanelView.DoubleKillText);

                if (DoubleKill != null)
                {
                    DoubleKill(killedEnemyTypes);
                }
            }
            else if (killedEnemyTypes.Count > 2)
            {
                ShowMultiKill(ComboTypes.TripleKill, _pouSmash.GamePanelView.TripleKill);

                if (TripleKill != null)
                {
                    TripleKill(killedEnemyTypes);
                }
            }
        }

        private void ShowMultiKill(ComboTypes comboType, RectTransform multiKillText)
        {
            // Audio plays even when no text object is set.
            _pouSmash.AudioController.PlayComboAudios(comboType);

            if (multiKillText == null)
            {
                return;
            }

            multiKillText.gameObject.SetActive(true);
            // Shows the text and hides it again after MultiKillTextTime seconds.
            MELRETRACoroutineController.DoAfterGivenTime(MultiKillTextTime, () => multiKillText.gameObject.SetActive(false));
        }

        private void SetComboCount(int comboCount)
        {
            ComboCount = comboCount;

            var comboText = _pouSmash.GamePanelView.ComboKillText;
            if (comboText == null)
            {
                return;
            }

            // The text is updated even while hidden, and it shows only at ComboTextThreshold kills
            // or more.
            comboText.gameObject.SetActive(ComboCount >= ComboTextThreshold);
            comboText.text = "x" + ComboCount;
        }

        private void LevelController_LevelStarted(EpisodeTypes episodeType, int levelId)
        {
            SetComboCount(0);
        }

        private void LevelController_SurvivalStarted(EpisodeTypes episodeType)
        {
            SetComboCount(0);
        }
    }
}
