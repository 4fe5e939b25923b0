/*
 * Implements a spell that, for a fixed span timed on a Chronos timeline, stops enemies and
 * throwables near the player's base and pushes them along their local y axis. UseSpell refuses a
 * cast while one is running or when no uses remain, and otherwise hands over to
 * UseSpellWithoutRequest. That method spends a use, starts the push loop and a four-second timer,
 * and shows the wind effect. The two coroutines share _isSpellActive: the push loop sets it and
 * runs while it stays true, and the timer clears it. Once it is cleared, the loop releases the
 * affected objects and hides the effect.
 */
namespace Assets.Scripts.Game.Spells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CharacterBehaviours;
    using CharacterBehaviours.Obsadex;
    using Plugins.Raldadex;
    using Views;
    using PouSmashLibrary.Data.Helpers.Enums;

    using UnityEngine;
    using Chronos;

    public class WhirlWind : SpellItem
    {
        /// <summary>
        /// Public hook raised with true by FireWhirlWindStartedEvent and with false by
        /// FireWhirlWindEndedEvent; the null checks there let it fire with no subscribers.
        /// </summary>
        public static event Action<bool> WhirlWindStartedOrEnded;

        /// <summary>
        /// Wind effect object: it is shown when a cast starts and hidden when the push loop ends or
        /// the component is disabled, and its Animator is paused along with the game.
        /// </summary>
        public GameObject WindPrefab;
        /// <summary>
        /// True while a cast runs. WhirlWindCoroutine sets it, WhirlWindTimerCoroutine clears it,
        /// and UseSpell checks it to refuse overlapping casts.
        /// </summary>
        private bool _isSpellActive;
        private Coroutine _currentCoroutine;

        /// <summary>
        /// Only the first entry is read, as the start value of the Lerp that scales each push step;
        /// Initialize adds 3 when the list is empty.
        /// </summary>
        public List<float> LevelPushDistances;
        public bool FirstSpellIteration;

        /// <summary>
        /// Set to TempConstants.WHIRLWIND_PUSH_TIME by Initialize when left at zero.
        /// </summary>
        public float SpellTime;
        /// <summary>
        /// Set to TempConstants.WHIRLWIND_PUSH_SPEED by Initialize when left at zero.
        /// </summary>
        public float PushSpeed;

        public bool AffectsCivilians;

        private Animator _whirlwindAnimator;
            
        /// <summary>
        /// Clock for every wait in the spell, so the push steps and the timer follow the time scale
        /// of the Enemy global clock rather than raw time.
        /// </summary>
        public Timeline WhirlwindTimeLine;

        public void Awake()
        {
            // The pause handler reads this Animator, so it relies on this lookup having run one
            // fixed update after Awake.
            MELRETRACoroutineController.DoAfterFixedUpdate(
                () =>
                {
                    _whirlwindAnimator = WindPrefab.GetComponent<Animator>();
                });

                 // Reuses a Timeline already on the object or adds one, so repeated setup does not
                 // stack components.
                 WhirlwindTimeLine = this.gameObject.GetComponent<Timeline>() == null ? this.gameObject.AddComponent<Timeline>() : this.gameObject.GetComponent<Timeline>();
                
                // Global mode with key Enemy makes the timeline take its time scale from the
                // global clock of that name; rewinding is turned off.
                WhirlwindTimeLine.mode= TimelineMode.Global;
            
                WhirlwindTimeLine.globalClockKey = "Enemy";

                WhirlwindTimeLine.rewindable = false;
            
        }
        
        private void OnEnable()
        {
            SetSpellAmountLabel();

            Initialize();
            
           
            // Subscribed here and removed in OnDisable, so the handler only runs while the
            // component is enabled.
            GamePanelView.GamePausedEvent += GamePanelViewOnGamePausedEvent;

        }

        public void OnDisable()
        {
            // Hides the wind effect whenever the component is disabled, whatever state a cast is
            // in.
            WindPrefab.SetActive(false);

            GamePanelView.GamePausedEvent -= GamePanelViewOnGamePausedEvent;
        }
        
        /// <summary>
        /// Pausing disables the wind Animator and unpausing re-enables it, which freezes the effect
        /// animation during a pause.
        /// </summary>
        protected void GamePanelViewOnGamePausedEvent(bool isGamePaused)
        {
            if (isGamePaused)
            {
                _whirlwindAnimator.enabled = false;
            }
            else
            {
                _whirlwindAnimator.enabled = true;
            }
        }

        /// <summary>
        /// Runs on every enable and clears the active flag. It fills defaults: a SpellTime or
        /// PushSpeed of zero becomes the TempConstants value (5 each), a null LevelPushDistances
        /// becomes an empty list, and an empty list gets the single distance 3. Values other than
        /// zero that were set in the inspector are kept.
        /// </summary>
        public override void Initialize()
        {
            _isSpellActive = false;


            LevelPushDistances = LevelPushDistances ?? new List<float>();


            if (SpellTime == 0)
            {
                SpellTime = TempConstants.WHIRLWIND_PUSH_TIME;
            }

            if (PushSpeed == 0)
            {
                PushSpeed = TempConstants.WHIRLWIND_PUSH_SPEED;
            }

            if (LevelPushDistances.Count <= 0)
            {
                LevelPushDistances.Add(3);
            }
        }

        /// <summary>
        /// base.UseSpell runs before the local cast, and only when no cast is active and enough
        /// uses remain.
        /// </summary>
        public override void UseSpell()
        {
            if (_isSpellActive || !CheckSpellAmountIsEnough())
            {
                return;
            }

            base.UseSpell();

            UseSpellWithoutRequest();
        }

        private void OnUseSpellRequestFinished(BestHTTP.HTTPRequest originalrequest, BestHTTP.HTTPResponse response)
        {
            if (response.StatusCode == 0)
            {
                return;
            }
            if (response.StatusCode == 200)
            {
                if (CheckSpellAmountIsEnough())
                {
                    DecreaseSpellAmount();

                    SetSpellAmountLabel();


                }

                byte spellLevel = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.Whirlwind].level;


                _currentCoroutine = MELRETRACoroutineController.StartChildCoroutine(WhirlWindCoroutine(4, 4));




                WindPrefab.SetActive(true);

                MELRETRACoroutineController.DoAfterFixedUpdate(
                    () =>
                    {
                        WindPrefab.GetComponent<SpellEffectBehaviour>().ChangeAnimationEffect(spellLevel);
                    });

                _pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;


            }
            else
            {
                Debug.LogError("OnUseSpellRequestFinished FAILED !!!!!");
            }
        }
        
        /// <summary>
        /// Reads the player's Whirlwind level and takes effectModifier1 of that level's stats as
        /// the push radius around the base. The amount is checked again here because this method is
        /// public. On success it spends one use and starts the push loop with that radius and the
        /// default 0.05 s step. The timer then ends the cast after 4 timeline seconds. Success or
        /// failure is reported through FireSpellIsUsedEvent.
        /// </summary>
        public void UseSpellWithoutRequest()
        {
            byte spellLevel = PouSmash.Instance.UserData.UserSpells[PlayerSpellTypes.Whirlwind].level;

            float spellPushTime = PouSmash.Instance.Spells[PlayerSpellTypes.Whirlwind].SpellStats[spellLevel].effectModifier2;
            float levelDistance = PouSmash.Instance.Spells[PlayerSpellTypes.Whirlwind].SpellStats[spellLevel].effectModifier1;

            if (CheckSpellAmountIsEnough())
            {
                DecreaseSpellAmount();

                SetSpellAmountLabel();

                _currentCoroutine = MELRETRACoroutineController.StartChildCoroutine(WhirlWindCoroutine(levelDistance));

                MELRETRACoroutineController.StartChildCoroutine( WhirlWindTimerCoroutine(4));

                // Turns the Animator back on in case a pause left it off.
                if (!WindPrefab.activeSelf) { WindPrefab.SetActive(true); }
                if (WindPrefab.GetComponent<Animator>() != null) { WindPrefab.GetComponent<Animator>().enabled = true; }


                // The level-specific effect is applied one fixed update later, after the prefab
                // has been activated.
                MELRETRACoroutineController.DoAfterFixedUpdate(
                    () =>
                    {
                        WindPrefab.GetComponent<SpellEffectBehaviour>().ChangeAnimationEffect(spellLevel);
                    });

                _pouSmash.UserData.UserSpells[SpellType].lastUsedTime = DateTime.UtcNow;

				// Infinite story mode reports level id 1000; every other mode reports the current
				// level's id.
				FireSpellIsUsedEvent(true, PlayerSpellTypes.Whirlwind, _pouSmash.UserData.UserSpells[SpellType].level,
					GamePanelView.CurrentGameType == GameTypes.StoryLevelInfinite ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
			}
			else
			{
                FireSpellIsUsedEvent(false, PlayerSpellTypes.Whirlwind, _pouSmash.UserData.UserSpells[SpellType].level,
					GamePanelView.CurrentGameType == GameTypes.StoryLevelInfinite ? 1000 : _pouSmash.LevelController.CurrentLevel.id);
            }
        }

        /// <summary>
        /// Clears _isSpellActive after time seconds on the Enemy clock, which makes
        /// WhirlWindCoroutine leave its loop at its next check.
        /// </summary>
        public IEnumerator WhirlWindTimerCoroutine(float time)
        {
            yield return WhirlwindTimeLine.WaitForSeconds(time);
            _isSpellActive = false;
        }

        /// <summary>
        /// On each step it collects enemies again (civilians too when AffectsCivilians is set)
        /// along with the spawned throwables. Those within levelPushDistance of the base, by 2D
        /// distance, get IsStop set and are moved along local y. The loop then waits delta seconds
        /// on the timeline. The step scale is Lerp(LevelPushDistances[0], 1, delta): with the
        /// default 3 and a delta of 0.05 it is 3 + (1 − 3) × 0.05 = 2.9. A delta of 1 or more gives
        /// 1, because Lerp clamps.
        /// </summary>
        public IEnumerator WhirlWindCoroutine(float levelPushDistance, float delta = 0.05f)
        {
            _isSpellActive = true;
           
                
                List<BaseThrowableBehaviour> tempThrowableList = PouSmash.Instance.GamePanelView
                    .SpawnedThrowables;
                
                List<StandardEnemyBehaviour> tempCharList = PouSmash.Instance.GamePanelView
                    .CollectAllEnemiesCurrentlyOnLevel(AffectsCivilians);


                var temp = 0f;

                while (_isSpellActive)
                {
                    // A zero delta ends the coroutine at once, skipping the release loops and the
                    // effect hiding below.
                    if (delta == 0) { yield break; }
                    
                    tempCharList = PouSmash.Instance.GamePanelView
                        .CollectAllEnemiesCurrentlyOnLevel(AffectsCivilians);

                    tempThrowableList = PouSmash.Instance.GamePanelView
                        .SpawnedThrowables;

                    foreach (var _standardEnemyBehaviour in tempCharList)
                    {
                        if (_standardEnemyBehaviour != null)
                        {
                            if (Vector2.Distance(_standardEnemyBehaviour.transform.position,
                                    PouSmash.Instance.GamePanelView.BaseTransform.position) <= levelPushDistance)
                            {
                                // Enemies are held in place and lose side speed; their push step
                                // is also multiplied by WalkSpeedY.
                                _standardEnemyBehaviour.IsStop = true;
                                _standardEnemyBehaviour.WalkSpeedX = 0;

                                _standardEnemyBehaviour.transform.Translate(0,
                                    (float) _standardEnemyBehaviour.WalkSpeedY * Time.deltaTime *
                                    Mathf.Lerp(LevelPushDistances[0], 1, delta),
                                    0);
                            }
                        }
                    }

                    foreach (var _throwableBehaviour in tempThrowableList)
                    {
                        if (_throwableBehaviour != null)
                        {
                            if (Vector2.Distance(_throwableBehaviour.transform.position,
                                    PouSmash.Instance.GamePanelView.BaseTransform.position) <= levelPushDistance)
                            {
                                // Throwables flying up are left alone. The others are stopped and
                                // moved toward positive local y, about 2.9 units per second in the
                                // default case, against the negative y step that Move applies to
                                // Down throwables.
                                if (_throwableBehaviour.DirectionType != DirectionTypes.Up)
                                {
                                    _throwableBehaviour.IsStop = true;
                                    _throwableBehaviour.transform.Translate(0,
                                        Time.deltaTime * Mathf.Lerp(LevelPushDistances[0], 1, delta),
                                        0);
                                }
                            }
                        }
                    }


                    yield return WhirlwindTimeLine.WaitForSeconds(delta);

                    temp += delta;
                }

                
                // Only objects from the last collection pass are released. Enemies get IsStop
                // cleared and SetEnemyMovement(1), throwables get IsStop cleared. An enemy in that
                // pass is released even if it was outside the radius and never stopped.
                foreach (var _standardEnemyBehaviour in tempCharList)
                {
                    if (_standardEnemyBehaviour != null)
                    {
                        _standardEnemyBehaviour.IsStop = false;
                        _standardEnemyBehaviour.SetEnemyMovement(1);
                    }
                }

                
                foreach (var _throwableBehaviour in tempThrowableList)
                {
                    if (_throwableBehaviour != null)
                    {
                        _throwableBehaviour.IsStop = false;
                    }
                }


           

            // Hides the effect once the cast is over.
            WindPrefab.SetActive(false);
        }

        /// <summary>
        /// Raises WhirlWindStartedOrEnded with true; FireWhirlWindEndedEvent below raises it with
        /// false.
        /// </summary>
        public void FireWhirlWindStartedEvent()
        {
            if (WhirlWindStartedOrEnded != null) { WhirlWindStartedOrEnded(true); }
        }

        public void FireWhirlWindEndedEvent()
        {
            if (WhirlWindStartedOrEnded != null) { WhirlWindStartedOrEnded(false); }
        }
    }
}
