/*
 * Runs a stone boss through repeated charge-and-attack cycles driven by wave starts. WaveStarted
 * reads the wave's attack level, charge time, damage and interrupt count, then schedules
 * BossCoroutine, which leads to EnrageAndAttack, then the EnrageCoroutine countdown, then
 * HitToPlayer. During the countdown, calls to InterruptBoss count down smashes through
 * ShortInterruptBoss until a full interrupt stops the charge. Level 3 attacks damage the hero
 * directly after a particle effect; levels 1 and 2 launch fist objects and finish when the
 * fist-returned events are raised. _isEnraging and _isAttacking block a new charge or attack while
 * one is running.
 */
using System;
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Manager;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.Bosses
{
    public class StoneBossBossBehaviour : StandardBossBehaviour
    {
        /// <summary>
        /// Maps each effect type to a clip; every playback first checks ContainsKey, so a missing
        /// effect is skipped.
        /// </summary>
        [Serializable]
        public class StoneBossEffectsAudioDefinitonDictionary : SerializableDictionary<StoneBossEffectTypes, AudioClip>
        {

        }

        #region Attack Fists


        public GameObject LeftFist;
        public GameObject RightFist;
        public GameObject SingleFist;

        #endregion

        #region Attack_3
        public ParticleSystem Attack03Particle;
        public ParticleSystem Attack03LeftSmokeParticle;
        public ParticleSystem Attack03RightSmokeParticle;
        #endregion

        #region Events

        /// <summary>
        /// Static, so it is shared by every stone boss instance and raised whenever any of them
        /// launches an attack.
        /// </summary>
        public static Action AttackStarted;

        /// <summary>
        /// Raised through FireSingleFistReturned and FireBothFistsReturned. The attack coroutine
        /// adds one-shot handlers that remove themselves when they run.
        /// </summary>
        public event Action SingleFistReturned;
        public event Action BothFistsReturned;

        #endregion

        #region Audio Variables

        [HideInInspector]
        public AudioSource BossThrowEffectAudioSource;

        [SerializeField]
        public StoneBossEffectsAudioDefinitonDictionary Effects = new StoneBossEffectsAudioDefinitonDictionary();
        #endregion


        /// <summary>
        /// A mismatch between AngerLevelDamages and MaxAngerLevel is only logged, and start-up
        /// continues.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            if (AngerLevelDamages.Length < MaxAngerLevel)
            {
                Debug.LogErrorFormat("The boss {0} has {1} anger levels but {2} levels of damages! Fix that or the game will crash!",
                                     gameObject.name,
                                     MaxAngerLevel,
                                     AngerLevelDamages.Length);
            }


            if (BossThrowEffectAudioSource == null)
            {
                BossThrowEffectAudioSource = gameObject.AddComponent<AudioSource>();
                BossThrowEffectAudioSource.playOnAwake = false;
            }
        }

        /// <summary>
        /// Left empty, so nothing from the base Start runs for this boss.
        /// </summary>
        public override void Start()
        {
        }

        #region Audio Methods

        /// <summary>
        /// Unsubscribes first, so it handles only one level result per enable. A win plays the
        /// Victory effect and any other result plays Failed.
        /// </summary>
        void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {

            LevelController.LevelCompleted -= LevelCompleted;
            if (levelResult == LevelResults.Win)
            {
                if (Effects.ContainsKey(StoneBossEffectTypes.Victory))
                    PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Victory);
            }
            else
            {
                if (Effects.ContainsKey(StoneBossEffectTypes.Failed))
                    PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Failed);
            }
        }

        /// <summary>
        /// The stand clip can play only after base.OnEnable has created BossStandAudioSource, so
        /// this order must be kept.
        /// </summary>
        public override void OnEnable()
        {
            LevelController.LevelCompleted += LevelCompleted;
            WaveManager.WaveStarted += WaveStarted;
            base.OnEnable();
            InitializeBoss();
            _pouSmash.AudioController.PlayAudio(BossStandAudioSource, BossStand_AudioClip, 0u, false);
        }

        /// <summary>
        /// waveNo indexes WaveAttackData, and the resulting anger level indexes AttackProperties.
        /// Example: HitMultiplier 1.5 with DamageToPlayer 20 gives ModifiedDamage 30. Equal min and
        /// max power-up times give a fixed delay; otherwise a random float between them is used.
        /// </summary>
        void WaveStarted(int waveNo)
        {
            _angerLevel = Enemy.WaveAttackData[waveNo].AttackType;

            BossAttackPrepTime = Enemy.AttackProperties[_angerLevel].ChargeTime;

            ModifiedDamage = Enemy.AttackProperties[_angerLevel].HitMultiplier * DamageToPlayer;

            NumberOfSmashesRequiredToInterruptAttack = Enemy.AttackProperties[_angerLevel].InterruptCount;

            if (Enemy.WaveAttackData[waveNo].MinPowerUpTime.Equals(Enemy.WaveAttackData[waveNo].MaxPowerUpTime))
            {
                _bossCoroutine = MELRETRACoroutineController.StartChildCoroutine(BossCoroutine(Enemy.WaveAttackData[waveNo].MinPowerUpTime));
            }
            else
            {
                _bossCoroutine = MELRETRACoroutineController.StartChildCoroutine(BossCoroutine(UnityEngine.Random.Range((float)Enemy.WaveAttackData[waveNo].MinPowerUpTime, (float)Enemy.WaveAttackData[waveNo].MaxPowerUpTime)));
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();

            WaveManager.WaveStarted -= WaveStarted;
            LevelController.LevelCompleted -= LevelCompleted;
        }

        #endregion

        /// <summary>
        /// Update and Move are empty because this boss does not move; all of its behaviour runs
        /// from events and coroutines.
        /// </summary>
        public override void Update()
        {
        }

        public override void Move()
        {
        }

        /// <summary>
        /// Ignored while already enraging or attacking. It resets the smash counter to the wave's
        /// interrupt count before the countdown starts.
        /// </summary>
        public override void EnrageAndAttack(float time)
        {
            if (_isAttacking || _isEnraging) return;
            _smashesLeftForCurrentAttack = NumberOfSmashesRequiredToInterruptAttack;
            _isEnraging = true;
            SetAnimationParameters(new AnimParam(AnimationParameters.Enrage, typeof(bool), true.ToString()));
            _enrageCoroutine = MELRETRACoroutineController.StartChildCoroutine(EnrageCoroutine(time));
        }

        /// <summary>
        /// Raises the static AttackStarted before the animation and the attack coroutine begin.
        /// </summary>
        public override void HitToPlayer()
        {
            if (_isAttacking) return;
            _isAttacking = true;
            FireAttackStarted();
            SetAnimationParameters(new AnimParam(AnimationParameters.AttackLaunch, typeof(bool), true.ToString()));
            MELRETRACoroutineController.StartChildCoroutine(HitToPlayerCoroutine());
        }

        public override void InitializeBoss()
        {
            base.InitializeBoss();
            EnemyMoveAnimator.SetTrigger("IsStartForming");
            // The forming trigger is reset after 1 second, so it does not fire again on a later
            // transition.
            MELRETRACoroutineController.DoAfterGivenTime(1, () => EnemyMoveAnimator.ResetTrigger("IsStartForming"));
        }

        /// <summary>
        /// Does nothing unless enraging. With more than one smash left, it hands off to
        /// ShortInterruptBoss. Example with 3 required: the first call drops the count to 2, the
        /// second to 1, and the third takes the full-interrupt branch. The full interrupt stops the
        /// countdown, empties the anger bar, raises InterruptCompleted and switches the animator
        /// from Enrage to Interrupt.
        /// </summary>
        public override void InterruptBoss()
        {
            if (_isEnraging && _smashesLeftForCurrentAttack > 1)
            {
                ShortInterruptBoss();
            }
            else if (_isEnraging)
            {
                _pouSmash.AudioController.StopAudio(BossCountDownAudioSource);
                _isInterrupted = true;
                _isEnraging = false;
                _isAttacking = false;


                StopCoroutine(_enrageCoroutine);
                FireInterruptCompleted();

                PouSmash.Instance.GamePanelView.BossAngerBarBackground.fillAmount = 0f;

                SetAnimationParameters(new AnimParam(AnimationParameters.Interrupt, typeof(bool), true.ToString()),
                                       new AnimParam(AnimationParameters.Enrage, typeof(bool), false.ToString()),
                                       new AnimParam(AnimationParameters.AttackLaunch, typeof(bool), false.ToString()));
                MELRETRACoroutineController.StartChildCoroutine(InterruptBossCoroutine());
            }
        }

        /// <summary>
        /// The earlier stored coroutine is passed to StopCoroutine before a new one replaces the
        /// handle.
        /// </summary>
        public override void ShortInterruptBoss()
        {
            if (_isEnraging)
            {
                SetAnimationParameters(new AnimParam(AnimationParameters.ShortInterrupt, typeof(bool), false.ToString()));
                _isShortInterrupted = true;
                if (_shortInterruptBossCoroutine != null)
                    StopCoroutine(_shortInterruptBossCoroutine);
                _shortInterruptBossCoroutine = MELRETRACoroutineController.StartChildCoroutine(ShortInterruptBossCoroutine());
            }
        }

        /// <summary>
        /// Waits the Interrupt clip length divided by its speed multiplier on the enemy clock; a 2
        /// s clip at multiplier 2 waits 1 s. It then plays the stand effect with a 17000-sample
        /// delay, reforms the shield and clears _isInterrupted.
        /// </summary>
        public IEnumerator InterruptBossCoroutine()
        {
            PouSmash.Instance.GamePanelView.DisableBossBars();
            yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetAnimationData("Interrupt").AnimationClip.length /
                BossAnimations.GetAnimationData("Interrupt").AnimationSpeedMultiplier);
            if (Effects.ContainsKey(StoneBossEffectTypes.Stand))
            {
                PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Stand, 17000u);
            }
            ManageBossShieldVisual(BossShieldStatus.Forming);
            SetAnimationParameters(AnimationParameters.Interrupt, typeof(bool), false.ToString());
            _isInterrupted = false;
        }

        /// <summary>
        /// Waits one fixed step, then quits if the enrage has ended, or escalates to a full
        /// interrupt if no smashes are left. Otherwise it decrements the counter and sets the anger
        /// bar to remaining/required, so 3 becomes 2 and gives 2/3. It then shows the shield hit
        /// for the ShortInterrupt clip's scaled length before clearing it.
        /// </summary>
        public IEnumerator ShortInterruptBossCoroutine()
        {
            yield return EnemyTimeline.WaitForSeconds(EnemyTimeline.fixedDeltaTime);

            if (!_isEnraging)
            {
                yield break;
            }
            if (_smashesLeftForCurrentAttack < 1)
            {
                PouSmash.Instance.GamePanelView.SetAngerBarFillAmount((float)_smashesLeftForCurrentAttack / NumberOfSmashesRequiredToInterruptAttack);
                _isShortInterrupted = false;
                SetAnimationParameters(AnimationParameters.ShortInterrupt, typeof(bool), false.ToString()); //Set animation variable to false before calling InterruptBoss!
                SetAnimationParameters(AnimationParameters.Interrupt, typeof(bool), true.ToString());
                InterruptBoss();
                yield break;
            }
            if (Effects.ContainsKey(StoneBossEffectTypes.Threat))
                PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Threat);
            _smashesLeftForCurrentAttack--;
            PouSmash.Instance.GamePanelView.SetAngerBarFillAmount((float)_smashesLeftForCurrentAttack / NumberOfSmashesRequiredToInterruptAttack);

            SetAnimationParameters(new AnimParam(AnimationParameters.ShortInterrupt, typeof(bool), true.ToString()));
            ManageBossShieldVisual(BossShieldStatus.Hit);

            yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetAnimationData("ShortInterrupt").AnimationClip.length /
                BossAnimations.GetAnimationData("ShortInterrupt").AnimationSpeedMultiplier);

            SetAnimationParameters(AnimationParameters.ShortInterrupt, typeof(bool), false.ToString());
            ManageBossShieldVisual(BossShieldStatus.NoHit);
            _isShortInterrupted = false;
        }

        /// <summary>
        /// Level 3 splits the scaled Attack3 duration 65/35 around the particle burst. For a 2 s
        /// clip at multiplier 1, the particles start at 1.3 s and the hero takes ModifiedDamage at
        /// 2.0 s. Levels 1 and 2 wait for the launch animation and then activate fists.
        /// </summary>
        public IEnumerator HitToPlayerCoroutine()
        {
            if (_angerLevel == 3)
            {
                _pouSmash.AudioController.StopAudio(BossStandAudioSource);
                _pouSmash.AudioController.PlayAudio(BossAttackAudioSource, BossAttack3_AudioClip, 17000, false);

                yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetAnimationData("Attack3").AnimationClip.length
                    / BossAnimations.GetAnimationData("Attack3").AnimationSpeedMultiplier * 0.65f);
                // A burst that is still playing is stopped so that Play restarts it from the
                // beginning.
                if (Attack03Particle.isPlaying)
                {
                    Attack03Particle.Stop();
                }
                Attack03Particle.Play();
                Attack03LeftSmokeParticle.Play();
                Attack03RightSmokeParticle.Play();

                yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetAnimationData("Attack3").AnimationClip.length
                    / BossAnimations.GetAnimationData("Attack3").AnimationSpeedMultiplier * 0.35f);

                if (Effects.ContainsKey(StoneBossEffectTypes.AfterAttack))
                    PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.AfterAttack, 23000u);

                GamePanelView.Instance.BaseHeroBehaviour.Hit(ModifiedDamage);
                SetAnimationParameters(AnimationParameters.AttackLaunch, typeof(bool), false.ToString());
                _isAttacking = false;
                // A level id that is not a multiple of 40, with the current wave number equal to
                // the wave count, ends the boss with the short defeat. Otherwise base health under
                // 31 plays the threat effect.
                if (PouSmash.Instance.LevelController.CurrentLevel.id % 40 != 0
                    && PouSmash.Instance.LevelController.CurrentLevel.waves.Count == PouSmash.Instance.GamePanelView.WaveManager.CurrentWaveNumber)
                {
                    PlayShortDefeatAnimation();
                }
                else if (_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth < 31)
                {
                    //warning level
                    if (Effects.ContainsKey(StoneBossEffectTypes.Threat))
                        PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Threat);
                }



                yield break;
            }
            _pouSmash.AudioController.StopAudio(BossStandAudioSource);
            // The wait key is built from the level, for example "Attack1Launch" for level 1.
            yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetActualAnimationWaitTime("Attack" + _angerLevel + "Launch"));
            if (_angerLevel == 1)
            {
                if (Effects.ContainsKey(StoneBossEffectTypes.Hit1))
                    PlayBossEffectAudio(BossThrowEffectAudioSource, StoneBossEffectTypes.Hit1);

                // If an Attack1 effect is defined, it is assigned to this same source right after,
                // replacing the attack clip.
                BossEffectAudioSource.clip = BossAttack1_AudioClip;
                BossEffectAudioSource.Play(0u);

                if (Effects.ContainsKey(StoneBossEffectTypes.Attack1))
                {
                    PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Attack1);
                }
                SingleFist.SetActive(true);
                // The handler removes itself when it runs, so each launch handles one return.
                SingleFistReturned += StoneBossBossBehaviour_SingleFistReturned;

            }
            else if (_angerLevel == 2)
            {

                Debug.LogError("HIT 2 !!!!");
                if (Effects.ContainsKey(StoneBossEffectTypes.Hit2))
                    PlayBossEffectAudio(BossThrowEffectAudioSource, StoneBossEffectTypes.Hit2);

                BossEffectAudioSource.clip = BossAttack2_AudioClip;
                BossEffectAudioSource.Play(0u);

                if (Effects.ContainsKey(StoneBossEffectTypes.Attack2))
                    PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.Attack2);

                LeftFist.SetActive(true);
                RightFist.SetActive(true);
                BothFistsReturned += StoneBossBossBehaviour_BothFistsReturned;
            }
        }

        /// <summary>
        /// Fires AttackComplete and frees the boss to attack again. After the Attack2Receive wait,
        /// it resets the trigger and AttackLaunch, and applies the same final-wave short-defeat
        /// check as the level 3 attack.
        /// </summary>
        private void StoneBossBossBehaviour_SingleFistReturned()
        {
            EnemyMoveAnimator.SetTrigger("AttackComplete");
            _isAttacking = false;
            Debug.LogError("FIST RETURNED");
            PouSmash.Instance.DoAfterGivenTime(BossAnimations.GetActualAnimationWaitTime("Attack2Receive"), () =>
            {
                EnemyMoveAnimator.ResetTrigger("AttackComplete");
                SetAnimationParameters(new AnimParam(AnimationParameters.AttackLaunch, typeof(bool), false.ToString()));
                if (PouSmash.Instance.LevelController.CurrentLevel.id % 40 != 0
                    && PouSmash.Instance.LevelController.CurrentLevel.waves.Count == PouSmash.Instance.GamePanelView.WaveManager.CurrentWaveNumber)
                {
                    PlayShortDefeatAnimation();
                }
            });
            SingleFistReturned -= StoneBossBossBehaviour_SingleFistReturned;
        }

        /// <summary>
        /// Same as the single-fist handler, but for the two-fist level 2 attack.
        /// </summary>
        private void StoneBossBossBehaviour_BothFistsReturned()
        {
            EnemyMoveAnimator.SetTrigger("AttackComplete");
            _isAttacking = false;
            PouSmash.Instance.DoAfterGivenTime(BossAnimations.GetActualAnimationWaitTime("Attack2Receive"), () =>
            {
                EnemyMoveAnimator.ResetTrigger("AttackComplete");
                SetAnimationParameters(new AnimParam(AnimationParameters.AttackLaunch, typeof(bool), false.ToString()));
                if (PouSmash.Instance.LevelController.CurrentLevel.id % 40 != 0
                    && PouSmash.Instance.LevelController.CurrentLevel.waves.Count == PouSmash.Instance.GamePanelView.WaveManager.CurrentWaveNumber)
                {
                    PlayShortDefeatAnimation();
                }
            });
            BothFistsReturned -= StoneBossBossBehaviour_BothFistsReturned;
        }

        /// <summary>
        /// Counts BossAttackPrepTime down in fixed-step increments and updates the timer bar each
        /// step. Example: 3 s with a 0.02 step takes 150 steps as the bar falls from 1 to 0. The
        /// waits run on the enemy clock, so that clock's scale changes the real duration. If the
        /// count is 0 or less, the attack starts at once; an interrupt stops this coroutine before
        /// HitToPlayer.
        /// </summary>
        public IEnumerator EnrageCoroutine(float time)
        {
            FireEnrageStarted();
            ManageBossShieldVisual(BossShieldStatus.Dissolving);
            float count = BossAttackPrepTime;

            PouSmash.Instance.GamePanelView.SetBossAttackTimerBarFillAmount(1f);
            PouSmash.Instance.GamePanelView.SetAngerBarFillAmount(1f);
            PouSmash.Instance.GamePanelView.EnableBossBars();

            _pouSmash.AudioController.StopAudio(BossStandAudioSource);
            _pouSmash.AudioController.PlayAudio(BossCountDownAudioSource, BossCountDown_AudioClip, 0u, false);

            if (Effects.ContainsKey(StoneBossEffectTypes.BeforeAttack))
                PlayBossEffectAudio(BossEffectAudioSource, StoneBossEffectTypes.BeforeAttack, 100000u);
            while (count > 0)
            {
                count -= Time.fixedDeltaTime;
                PouSmash.Instance.GamePanelView.SetBossAttackTimerBarFillAmount(count / BossAttackPrepTime);
                yield return EnemyTimeline.WaitForSeconds(Time.fixedDeltaTime);
            }

            _isEnraging = false;
            PouSmash.Instance.GamePanelView.DisableBossBars();
            SetAnimationParameters(AnimationParameters.Enrage, typeof(bool), false.ToString());
            ManageBossShieldVisual(BossShieldStatus.Forming);
            HitToPlayer();
        }

        /// <summary>
        /// Waits the wave's power-up time on the enemy clock before starting the charge.
        /// </summary>
        public IEnumerator BossCoroutine(float time)
        {
            yield return EnemyTimeline.WaitForSeconds(time);
            EnrageAndAttack(ModifiedDamage);
        }

        /// <summary>
        /// Plays only when effects are switched on and BossEffectAudioSource exists, even if
        /// another source is passed. The delay is in samples, and the key must be present in
        /// Effects.
        /// </summary>
        public void PlayBossEffectAudio(AudioSource BossAudioSource, StoneBossEffectTypes effectType, ulong delay = 0, bool isLoop = false, float volume = 1)
        {
            if (PouSmash.Instance.AudioController.GetEffectStatus() == EffectStatus.On && BossEffectAudioSource != null)
            {
                BossAudioSource.loop = isLoop;
                BossAudioSource.volume = volume;
                BossAudioSource.clip = Effects[effectType];
                BossAudioSource.Play(delay);
            }
        }

        /// <summary>
        /// Stops the countdown, hides the bars and fires the Victory trigger; the shield is left as
        /// it is.
        /// </summary>
        public override void PlayVictoryAnimation()
        {
            if (_enrageCoroutine != null) StopCoroutine(_enrageCoroutine);
            PouSmash.Instance.GamePanelView.DisableBossBars();
            SetAnimationParameters(AnimationParameters.Victory, typeof(AnimParam.Trigger), true.ToString());
            Debug.LogError("Victory Animation");
        }

        /// <summary>
        /// Each Fire method checks for subscribers before invoking the event.
        /// </summary>
        public void FireSingleFistReturned()
        {
            if (SingleFistReturned != null)
                SingleFistReturned();
        }

        public void FireBothFistsReturned()
        {
            if (BothFistsReturned != null)
                BothFistsReturned();
        }

        private void FireAttackStarted()
        {
            if (AttackStarted != null) AttackStarted();
        }
    }
}
