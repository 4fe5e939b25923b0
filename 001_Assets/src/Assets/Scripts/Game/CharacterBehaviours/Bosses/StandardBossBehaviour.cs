/*
 * Drives a boss enemy that charges an attack while the player smashes its shield. Awake gives the
 * boss its own Timeline on the global "Enemy" clock, and the subclass coroutines wait on that
 * clock. OnEnable and OnDisable clear the stored coroutine handles and pair the pause-event
 * subscription. InitializeBoss registers the boss with the game panel and resets the animator and
 * state flags before each fight. The shield animator, the defeat animations and shield damage are
 * shared here, while subclasses supply the enrage, attack and interrupt behaviour that reads and
 * writes the protected flags.
 */
using System;
using Assets.Plugins.Raldadex;
using Chronos;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.Bosses
{
    public abstract class StandardBossBehaviour : BaseEnemyBehaviour
    {
        /// <summary>
        /// ManageBossShieldVisual maps each value onto the shield animator's bool parameters.
        /// </summary>
        [HideInInspector]
        public enum BossShieldStatus
        {
            Forming,
            Hit,
            NoHit,
            Dissolving
        }

        #region Audio Variables

        /// <summary>
        /// These sources are created at runtime in OnEnable rather than assigned in the inspector.
        /// </summary>
        [HideInInspector]
        public AudioSource BossAttackAudioSource;

        [HideInInspector]
        public AudioSource BossCountDownAudioSource;

        [HideInInspector]
        public AudioSource BossStandAudioSource;

        [HideInInspector]
        public AudioSource BossEffectAudioSource;

        
        public AudioClip BossAttack1_AudioClip;
        public AudioClip BossAttack2_AudioClip;
        public AudioClip BossAttack3_AudioClip;
        public AudioClip BossCountDown_AudioClip;
        public AudioClip BossStand_AudioClip;

        #endregion


        #region Time Constraints

        /// <summary>
        /// Added in Awake and bound to the "Enemy" global clock, so that clock's time scale
        /// stretches or shrinks every boss wait made through WaitForSeconds.
        /// </summary>
        public Timeline EnemyTimeline;

        /// <summary>
        /// Running coroutine handles, so a coroutine can be stopped early, such as the enrage
        /// countdown on defeat or interrupt.
        /// </summary>
        protected Coroutine _enrageCoroutine;
        protected Coroutine _shortInterruptBossCoroutine;
        protected Coroutine _interruptCoroutine;
        protected Coroutine _bossCoroutine;

        #endregion

        public GameObject BossShield;
        public Animator BossShieldAnimator;



        /// <summary>
        /// Animator speed saved when the game pauses, so resuming restores it instead of forcing 1.
        /// </summary>
        protected float _lastSpeed;
        protected AnimationParameters _bossAnimationParameters;

        public EnemyAnimations BossAnimations;

        /// <summary>
        /// Set to 1 by InitializeBoss; subclasses overwrite it from wave data and use it to choose
        /// the attack.
        /// </summary>
        protected int _angerLevel;
        protected bool _isEnraging;
        protected bool _isAttacking;
        protected bool _isInterrupted;
        protected bool _isShortInterrupted;
        protected bool _isVictorious;
        protected bool _isDefeated;

        #region Events

        public event Action EnrageStarted;
        public event Action InterruptCompleted;

        public float[] AngerLevelDamages;
        public float DamageToPlayer;
        /// <summary>
        /// Used as the shield damage when HitToShield is called with its default of 0.
        /// </summary>
        public float ModifiedDamage;
        public float BossAttackPrepTime;
        public int MaxAngerLevel;
        public int NumberOfSmashesRequiredToInterruptAttack;

        #endregion
        #region Smash Loop

        /// <summary>
        /// Counts down the smashes still needed to fully interrupt the current enrage.
        /// </summary>
        protected int _smashesLeftForCurrentAttack;

        #endregion

        /// <summary>
        /// Must run before any coroutine waits on EnemyTimeline, since the Timeline component is
        /// created here; BossShield must carry an Animator.
        /// </summary>
        public override void Awake()
        {
            Enemy = _pouSmash.Enemies[EnemyType];
            BossShieldAnimator = BossShield.GetComponent<Animator>();
            EnemyTimeline = gameObject.AddComponent<Timeline>();
            EnemyTimeline.mode = TimelineMode.Global;
            EnemyTimeline.globalClockKey = "Enemy";
            EnemyTimeline.rewindable = false;
            gameObject.layer = LayerMask.NameToLayer("Boss");
        }

        public override void OnEnable()
        {
            // Each handle is passed by ref so the helper can reset the stored field for this
            // enable cycle.
            NullCoroutine(ref _bossCoroutine);
            NullCoroutine(ref _enrageCoroutine);
            NullCoroutine(ref _interruptCoroutine);
            NullCoroutine(ref _shortInterruptBossCoroutine);

            // Only the count-down source is checked, so the four sources are added once per object
            // and not again when a pooled boss is re-enabled.
            if (BossCountDownAudioSource == null)
            {
                BossCountDownAudioSource = gameObject.AddComponent<AudioSource>();
                BossCountDownAudioSource.playOnAwake = false;

                BossStandAudioSource = gameObject.AddComponent<AudioSource>();
                BossStandAudioSource.playOnAwake = false;
                // The stand sound loops until a coroutine stops it for an attack.
                BossStandAudioSource.loop = true;


                BossAttackAudioSource = gameObject.AddComponent<AudioSource>();
                BossAttackAudioSource.playOnAwake = false;

                BossEffectAudioSource = gameObject.AddComponent<AudioSource>();
                BossEffectAudioSource.playOnAwake = false;
            }

            // Removed again in OnDisable, which keeps one subscription per enable.
            GamePanelView.GamePausedEvent += GamePanelViewOnGamePausedEvent;
            PouSmash.Instance.GamePanelView.SetAngerBarFillAmount(1);
        }

        /// <summary>
        /// Freezes the boss animation by setting the animator speed to 0 and restores the saved
        /// speed on resume. Example: speed 1.5 is saved, set to 0, then set back to 1.5. Two pause
        /// events in a row would save 0 the second time.
        /// </summary>
        protected void GamePanelViewOnGamePausedEvent(bool isGamePaused)
        {
            if (EnemyMoveAnimator == null)
            {
                return;
            }

            if (isGamePaused)
            {
                _lastSpeed = EnemyMoveAnimator.speed;
                EnemyMoveAnimator.speed = 0f;
            }
            else
            {
                EnemyMoveAnimator.speed = _lastSpeed;
            }


        }

        public override void OnDisable()
        {
            NullCoroutine(ref _bossCoroutine);
            NullCoroutine(ref _enrageCoroutine);
            NullCoroutine(ref _interruptCoroutine);
            NullCoroutine(ref _shortInterruptBossCoroutine);

            // The boss bars are hidden, and the panel's boss reference is cleared only if one is
            // set.
            PouSmash.Instance.GamePanelView.DisableBossBars();
            GamePanelView.GamePausedEvent -= GamePanelViewOnGamePausedEvent;


            if (PouSmash.Instance.GamePanelView.SpawnedBoss != null)
            {
                PouSmash.Instance.GamePanelView.ClearBoss();
            }
        }

        public abstract void EnrageAndAttack(float time);
        public abstract void HitToPlayer();
        public abstract void InterruptBoss();

        public abstract void ShortInterruptBoss();

        public abstract void PlayVictoryAnimation();

        /// <summary>
        /// Call this before each fight. It registers this boss as SpawnedBoss, resets every
        /// animator parameter to false with AttackLevel 1, and clears the enrage, attack and
        /// interrupt flags.
        /// </summary>
        public virtual void InitializeBoss()
        {
            PouSmash.Instance.GamePanelView.SpawnedBoss = this;
            SetAnimationSpeedParameters();
            // NoHit first clears IsHit, so the forming shield does not start in its hit state.
            ManageBossShieldVisual(BossShieldStatus.NoHit);
            ManageBossShieldVisual(BossShieldStatus.Forming);

            SetAnimationParameters(new AnimParam(AnimationParameters.AttackLaunch, typeof(bool), false.ToString()),
                new AnimParam(AnimationParameters.Enrage, typeof(bool), false.ToString()),
                new AnimParam(AnimationParameters.Interrupt, typeof(bool), false.ToString()),
                new AnimParam(AnimationParameters.ShortDefeat, typeof(bool), false.ToString()),
                new AnimParam(AnimationParameters.Defeat, typeof(bool), false.ToString()),
                new AnimParam(AnimationParameters.Victory, typeof(bool), false.ToString()),
                new AnimParam(AnimationParameters.AttackLevel, typeof(int), 1.ToString()));
            _angerLevel = 1;

            _isAttacking = false;
            _isInterrupted = false;
            _isShortInterrupted = false;
            _isEnraging = false;

            _isSmashed = false;
        }

        /// <summary>
        /// Forming and Dissolving set their pair of bools so that only one of them is true. Hit is
        /// ignored while enraging, because the shield is dissolved then.
        /// </summary>
        public void ManageBossShieldVisual(BossShieldStatus bossShieldStatus)
        {
            switch (bossShieldStatus)
            {
                case BossShieldStatus.Forming:

                    BossShieldAnimator.SetBool("IsDissolving", false);
                    BossShieldAnimator.SetBool("IsForming", true);
                    break;
                case BossShieldStatus.Hit:
                    if (_isEnraging)
                    {
                        return;
                    }
                    BossShieldAnimator.SetBool("IsHit", true);
                    break;
                case BossShieldStatus.NoHit:
                    BossShieldAnimator.SetBool("IsHit", false);
                    break;
                case BossShieldStatus.Dissolving:
                    BossShieldAnimator.SetBool("IsForming", false);
                    BossShieldAnimator.SetBool("IsDissolving", true);
                    break;
            }
        }

        public void PlayRandomBossHitAudio()
        {
            // Stays silent during enrage and outside the InGame state.
            if (_isEnraging || GamePanelView.CurrentGameState != GameStates.InGame)
            {
                return;
            }
            // Random.Range with int arguments excludes the upper bound, so this yields only 1 or
            // 2.
            switch (UnityEngine.Random.Range(1, 3))
            {
                case 1:
                    PouSmash.Instance.AudioController.PlayInGameAudio(Common.AudioClipTypes.BossShield2);
                    break;
                case 2:
                    PouSmash.Instance.AudioController.PlayInGameAudio(Common.AudioClipTypes.BossShield3);
                    break;
                default:
                    Debug.LogError("Audio not found for boss shield effect");
                    break;
            }
        }

        /// <summary>
        /// Stops the enrage countdown, dissolves the shield, hides the bars and fires the Defeat
        /// trigger. Unlike the short defeat, it does not recycle the object.
        /// </summary>
        public virtual void PlayDefeatAnimation()
        {
            if (_enrageCoroutine != null) StopCoroutine(_enrageCoroutine);
            ManageBossShieldVisual(BossShieldStatus.Dissolving);
            PouSmash.Instance.GamePanelView.DisableBossBars();
            SetAnimationParameters(AnimationParameters.Defeat, typeof(AnimParam.Trigger), true.ToString());
        }

        public virtual void PlayShortDefeatAnimation()
        {
            if (_enrageCoroutine != null) StopCoroutine(_enrageCoroutine);
            ManageBossShieldVisual(BossShieldStatus.Dissolving);
            PouSmash.Instance.GamePanelView.DisableBossBars();
            SetAnimationParameters(AnimationParameters.ShortDefeat, typeof(AnimParam.Trigger), true.ToString());
            // The object goes back to the pool 2 seconds after the ShortDefeated wait time. For
            // example, a 1.5 s wait recycles it after 3.5 s.
            MELRETRACoroutineController.DoAfterGivenTime(BossAnimations.GetActualAnimationWaitTime("ShortDefeated") + 2, () => ObjectPoolManager.Recycle(gameObject));
        }


        #region Animation Parameter Methods

        /// <summary>
        /// Returns evenly spaced values from 0 to 1, one for each level. For example, 3 gives 0,
        /// 0.5 and 1. With 1 the only entry is 0/0, which float division gives as NaN.
        /// </summary>
        protected System.Collections.Generic.List<float> GetFillCoordinates(int maxAngerLevel)
        {
            Debug.LogError(MaxAngerLevel);
            System.Collections.Generic.List<float> fillCoordinates = new System.Collections.Generic.List<float>();
            for (int i = 0; i < maxAngerLevel; i++)
            {
                fillCoordinates.Add((float)i / (maxAngerLevel - 1));
            }
            return fillCoordinates;
        }

        /// <summary>
        /// Sets one float parameter per animation, named after it, such as
        /// "Attack3AnimationSpeedMultiplier". The coroutine waits divide clip lengths by the same
        /// multipliers.
        /// </summary>
        public virtual void SetAnimationSpeedParameters()
        {
            foreach (var anim in BossAnimations.AnimationData)
                EnemyMoveAnimator.SetFloat(anim.AnimationName + "AnimationSpeedMultiplier", anim.AnimationSpeedMultiplier);
        }

        #endregion

        /// <summary>
        /// Plays the hit-aura sound and forwards the damage to the shield view, using
        /// ModifiedDamage when the damage is 0. It returns whatever DecreaseShieldHealth returns.
        /// </summary>
        public virtual int HitToShield(float damage = 0)
        {
            _pouSmash.AudioController.PlayEnemyHitAuraAudio();
            return _pouSmash.GamePanelView.ShieldView.DecreaseShieldHealth(damage == 0 ? ModifiedDamage : damage);
        }
        protected void FireEnrageStarted()
        {
            if (EnrageStarted != null)
                EnrageStarted();
        }

        protected void FireInterruptCompleted()
        {
            if (InterruptCompleted != null)
                InterruptCompleted();
        }
    }
}
