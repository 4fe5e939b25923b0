/*
 * Boss that runs a wave-timed charge-then-attack cycle against the hero. On enable it subscribes
 * to WaveStarted and LevelCompleted. Each wave start loads that wave's attack type, charge time,
 * damage multiplier and interrupt count, then schedules BossCoroutine. From there control runs
 * through EnrageAndAttack, EnrageCoroutine's countdown, HitToPlayer and HitToPlayerCoroutine,
 * which deals the damage. Smashes during the charge go through InterruptBoss, which spends the
 * interrupt counter on short interrupts and then cancels the charge with a full interrupt. The
 * flags _isEnraging, _isAttacking, _isInterrupted and _isShortInterrupted are shared between these
 * steps and act as guards against overlapping runs.
 */
using System.Collections;
using Assets.Scripts.Game.Behaviours;
using Assets.Plugins.Raldadex;
using UnityEngine;
using Assets.Scripts.Common;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Game.Manager;
using Assets.Scripts.Game.Controllers;

namespace Assets.Scripts.Game.CharacterBehaviours.Bosses
{
    public class AniBossBehaviour : StandardBossBehaviour
    {
        /// <summary>
        /// Non-generic subclass marked Serializable so the inspector can hold the effect-to-clip
        /// map in Effects.
        /// </summary>
        [System.Serializable]
        public class AniEffectsAudioDefinitonDictionary : SerializableDictionary<AniEffectTypes, AudioClip> { }

        /// <summary>
        /// Static, so every subscriber hears attacks from any instance of this boss.
        /// </summary>
        public static System.Action AttackStarted = null;

        [SerializeField]
        public AniEffectsAudioDefinitonDictionary Effects = new AniEffectsAudioDefinitonDictionary();

        public override void Awake()
        {
            base.Awake();
            // Only logs the mismatch. The boss still initialises with the short damage table.
            if (AngerLevelDamages.Length < MaxAngerLevel)
            {
                Debug.LogErrorFormat("The boss {0} has {1} anger levels but {2} levels of damages! Fix that or the game will crash!", gameObject.name, MaxAngerLevel, AngerLevelDamages.Length);
            }
        }

        public override void Start()
        {
        }

        /// <summary>
        /// Unsubscribes first, so it runs at most once per subscription. It plays a clip only when
        /// the base health is 0 or less or a civilian was smashed.
        /// </summary>
        void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            LevelController.LevelCompleted -= LevelCompleted;

            if (_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth > 0 && !isCivilianSmashed) return;

            if (levelResult == LevelResults.Defeat)
            {
                // Failed
                if (Effects.ContainsKey(AniEffectTypes.Failed))
                {
                    PlayBossEffectAudio(AniEffectTypes.Failed);
                }
                return;
            }

            // Success
            int selectedOne = UnityEngine.Random.Range(1, 3);
            if (Effects.ContainsKey(selectedOne == 1 ? AniEffectTypes.Victory : AniEffectTypes.Victory2))
            {
                PlayBossEffectAudio(selectedOne == 1 ? AniEffectTypes.Victory : AniEffectTypes.Victory2);
            }
        }

        public override void OnEnable()
        {
            // Paired with the removals in OnDisable, so repeated enable and disable cycles do not
            // stack handlers.
            WaveManager.WaveStarted += WaveStarted;
            LevelController.LevelCompleted += LevelCompleted;

            base.OnEnable();
            InitializeBoss();

            _pouSmash.AudioController.PlayAudio(BossStandAudioSource, BossStand_AudioClip, 0, false);
        }

        void WaveStarted(int waveNo)
        {
            // The wave's attack type is the anger level, and it indexes AttackProperties. For
            // example, HitMultiplier 1.5 with DamageToPlayer 10 gives ModifiedDamage 15.
            _angerLevel = Enemy.WaveAttackData[waveNo].AttackType;
            BossAttackPrepTime = (float)Enemy.AttackProperties[_angerLevel].ChargeTime;
            ModifiedDamage = (float)Enemy.AttackProperties[_angerLevel].HitMultiplier * DamageToPlayer;
            NumberOfSmashesRequiredToInterruptAttack = Enemy.AttackProperties[_angerLevel].InterruptCount;

            // Equal bounds use the fixed time directly. Otherwise the float Random.Range picks a
            // delay between the two bounds, both included.
            if (Enemy.WaveAttackData[waveNo].MinPowerUpTime.Equals(Enemy.WaveAttackData[waveNo].MaxPowerUpTime))
            {
                _bossCoroutine = MELRETRACoroutineController.StartChildCoroutine(BossCoroutine((float)Enemy.WaveAttackData[waveNo].MinPowerUpTime));
            }
            else
            {
                _bossCoroutine = MELRETRACoroutineController.StartChildCoroutine(BossCoroutine(Random.Range((float)Enemy.WaveAttackData[waveNo].MinPowerUpTime, (float)Enemy.WaveAttackData[waveNo].MaxPowerUpTime)));
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();
            WaveManager.WaveStarted -= WaveStarted;
            LevelController.LevelCompleted -= LevelCompleted;
        }

        public override void Update()
        {

        }

        public override void Move()
        {

        }

        /// <summary>
        /// Ignored while a charge or attack is already running. Otherwise it refills the smash
        /// counter from the wave's InterruptCount before the countdown starts.
        /// </summary>
        public override void EnrageAndAttack(float time)
        {
            if (_isAttacking || _isEnraging) return;

            _smashesLeftForCurrentAttack = NumberOfSmashesRequiredToInterruptAttack;
            _isEnraging = true;

            SetAnimationParameters(new AnimParam(AnimationParameters.IsEnraging, typeof(bool), true.ToString()));

            _enrageCoroutine = MELRETRACoroutineController.StartChildCoroutine(EnrageCoroutine(time));
        }

        /// <summary>
        /// Writes the anger level into AttackType so the animator plays the matching attack, while
        /// the coroutine waits for the clip named "Attack" plus that level.
        /// </summary>
        public override void HitToPlayer()
        {
            if (_isAttacking) return;

            _isAttacking = true;
            FireAttackStarted();
            SetAnimationParameters(new AnimParam(AnimationParameters.IsAttacking, typeof(bool), true.ToString()));
            SetAnimationParameters(new AnimParam(AnimationParameters.AttackType, typeof(int), _angerLevel.ToString()));

            MELRETRACoroutineController.StartChildCoroutine(HitToPlayerCoroutine());
        }

        /// <summary>
        /// Acts only during a charge. While more than one smash is left, the smash becomes a short
        /// interrupt. For example, with InterruptCount 3 the first two smashes bring the counter
        /// from 3 to 1, and the third cancels the charge.
        /// </summary>
        public override void InterruptBoss()
        {
            if (_isEnraging)
            {
                if (_smashesLeftForCurrentAttack > 1)
                {
                    ShortInterruptBoss();
                    return;
                }

                _pouSmash.AudioController.StopAudio(BossCountDownAudioSource);
                _isInterrupted = true;
                _isEnraging = false;
                _isAttacking = false;

                // Stopping the charge coroutine here means its countdown never reaches
                // HitToPlayer, so the interrupted charge deals no damage.
                StopCoroutine(_enrageCoroutine);
                FireInterruptCompleted();

                PouSmash.Instance.GamePanelView.BossAngerBarBackground.fillAmount = 0;

                SetAnimationParameters(new AnimParam(AnimationParameters.IsInterrupted, typeof(bool), true.ToString()), new AnimParam(AnimationParameters.IsEnraging, typeof(bool), false.ToString()), new AnimParam(AnimationParameters.IsAttacking, typeof(bool), false.ToString()));

                MELRETRACoroutineController.StartChildCoroutine(InterruptBossCoroutine());
            }
        }

        /// <summary>
        /// Clears IsShortInterrupted now, and the coroutine sets it true one fixed step later, so
        /// each smash gives the animator a false-to-true change. A still-running short interrupt is
        /// stopped first, so only the newest one continues.
        /// </summary>
        public override void ShortInterruptBoss()
        {
            if (_isEnraging)
            {
                SetAnimationParameters(new AnimParam(AnimationParameters.IsShortInterrupted, typeof(bool), false.ToString()));
                _isShortInterrupted = true;

                if (_shortInterruptBossCoroutine != null)
                {
                    StopCoroutine(_shortInterruptBossCoroutine);
                }

                _shortInterruptBossCoroutine = MELRETRACoroutineController.StartChildCoroutine(ShortInterruptBossCoroutine());
            }
        }

        public IEnumerator InterruptBossCoroutine()
        {
            PouSmash.Instance.GamePanelView.DisableBossBars();
            Debug.LogError("INTERRUPT BOSS COROUTINE");
            // Waits for the length of the Interrupt clip divided by its speed multiplier, for
            // example 1.2 s at 2x, which is 0.6 s.
            yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetAnimationData("Interrupt").AnimationClip.length / BossAnimations.GetAnimationData("Interrupt").AnimationSpeedMultiplier);
            _pouSmash.AudioController.PlayAudio(BossStandAudioSource, BossStand_AudioClip, 0, false);
            if (Effects.ContainsKey(AniEffectTypes.Stand))
            {
                // AudioSource.Play takes its delay in samples at 44.1 kHz, so 17000 is about 0.39
                // s.
                PlayBossEffectAudio(AniEffectTypes.Stand, 17000);
            }
            SetAnimationParameters(AnimationParameters.IsInterrupted, typeof(bool), false.ToString());
            _isInterrupted = false;
            ManageBossShieldVisual(BossShieldStatus.Forming);
        }

        public IEnumerator ShortInterruptBossCoroutine()
        {
            yield return EnemyTimeline.WaitForSeconds(EnemyTimeline.fixedDeltaTime);
            Debug.LogError("SHORT INTERRUPT BOSS COROUTINE BEFORE IF");
            // The charge may have ended during the one-step wait, through a full interrupt or a
            // finished countdown. In that case the smash is dropped.
            if (!_isEnraging)
            {
                yield break;
            }
            Debug.LogError("SHORT INTERRUPT BOSS COROUTINE AFTER IF");
            // Reached only when the counter is already below 1, for example through a direct
            // ShortInterruptBoss call, and it hands off to a full interrupt.
            if (_smashesLeftForCurrentAttack < 1)
            {
                PouSmash.Instance.GamePanelView.SetAngerBarFillAmount((float)_smashesLeftForCurrentAttack / NumberOfSmashesRequiredToInterruptAttack);
                _isShortInterrupted = false;
                SetAnimationParameters(AnimationParameters.IsShortInterrupted, typeof(bool), false.ToString());
                SetAnimationParameters(AnimationParameters.IsInterrupted, typeof(bool), true.ToString());
                InterruptBoss();
                yield break;
            }

            if (Effects.ContainsKey(AniEffectTypes.Hit1))
            {
                PlayBossEffectAudio(AniEffectTypes.Hit1);
            }

            _smashesLeftForCurrentAttack--;
            // The anger bar shows the smashes left as a fraction, for example 2 / 3 ≈ 0.67 after
            // the first of three.
            PouSmash.Instance.GamePanelView.SetAngerBarFillAmount((float)_smashesLeftForCurrentAttack / NumberOfSmashesRequiredToInterruptAttack);

            SetAnimationParameters(new AnimParam(AnimationParameters.IsShortInterrupted, typeof(bool), true.ToString()));

            ManageBossShieldVisual(BossShieldStatus.Hit);

            yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetAnimationData("ShortInterrupt").AnimationClip.length / BossAnimations.GetAnimationData("ShortInterrupt").AnimationSpeedMultiplier);

            SetAnimationParameters(AnimationParameters.IsShortInterrupted, typeof(bool), false.ToString());

            ManageBossShieldVisual(BossShieldStatus.NoHit);

            _isShortInterrupted = false;
        }

        public IEnumerator HitToPlayerCoroutine()
        {
            Debug.LogError("HIT TO PLAYER COROUTINE");
            _pouSmash.AudioController.StopAudio(BossStandAudioSource);

            // "Attack1" or "Attack2"
            _pouSmash.AudioController.PlayAudio(BossAttackAudioSource, (_angerLevel == 1 ? BossAttack1_AudioClip : BossAttack2_AudioClip), 17000, false);

            yield return EnemyTimeline.WaitForSeconds(BossAnimations.GetActualAnimationWaitTime("Attack" + _angerLevel));

            // The int Random.Range(0, 2) returns 0 or 1, giving an even pick between the two
            // after-attack clips. The delay of 23000 samples is about 0.52 s.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                if (Effects.ContainsKey(AniEffectTypes.AfterAttack))
                {
                    PlayBossEffectAudio(AniEffectTypes.AfterAttack, 23000);
                }
            }
            else
            {
                if (Effects.ContainsKey(AniEffectTypes.AfterAttack2))
                {
                    PlayBossEffectAudio(AniEffectTypes.AfterAttack2, 23000);
                }
            }
            _pouSmash.AudioController.PlayAudio(BossStandAudioSource, BossStand_AudioClip, 0, false);

            // With a shield, only the damage that HitToShield returns as left over reaches the
            // hero, and a result of zero or less means the shield took it all.
            if (PouSmash.Instance.UserData.DoesUserHaveShield())
            {
                int healthTodamage = HitToShield(ModifiedDamage);

                if (healthTodamage > 0)
                {
                    GamePanelView.Instance.BaseHeroBehaviour.Hit(healthTodamage);
                }
            }
            else
            {
                GamePanelView.Instance.BaseHeroBehaviour.Hit(ModifiedDamage);
            }

            SetAnimationParameters(AnimationParameters.IsAttacking, typeof(bool), false.ToString());

            _isAttacking = false;


            // Plays the threat line once the base health is below 31.
            if (_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth < 31)
            {
                if (Effects.ContainsKey(AniEffectTypes.Threat))
                {
                    PlayBossEffectAudio(AniEffectTypes.Threat);
                }
            }
        }

        public IEnumerator EnrageCoroutine(float time)
        {
            FireEnrageStarted();

            ManageBossShieldVisual(BossShieldStatus.Dissolving);

            // The countdown uses BossAttackPrepTime, not the time argument. Each step takes off
            // one fixedDeltaTime and waits the same on EnemyTimeline. For example, 3 s at 0.02 s
            // per step gives about 150 updates of the timer bar.
            float count = BossAttackPrepTime;

            PouSmash.Instance.GamePanelView.SetBossAttackTimerBarFillAmount(1.0f);
            PouSmash.Instance.GamePanelView.SetAngerBarFillAmount(1.0f);
            PouSmash.Instance.GamePanelView.EnableBossBars();

            _pouSmash.AudioController.StopAudio(BossStandAudioSource);
            _pouSmash.AudioController.PlayAudio(BossCountDownAudioSource, BossCountDown_AudioClip, 0, false);


            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                if (Effects.ContainsKey(AniEffectTypes.BeforeAttack))
                {
                    // A delay of 100000 samples is about 2.27 s into the countdown.
                    PlayBossEffectAudio(AniEffectTypes.BeforeAttack, 100000);
                }
            }
            else
            {
                if (Effects.ContainsKey(AniEffectTypes.BeforeAttack2))
                {
                    PlayBossEffectAudio(AniEffectTypes.BeforeAttack2, 100000);
                }
            }
            while (count > 0f)
            {
                count -= Time.fixedDeltaTime;
                PouSmash.Instance.GamePanelView.SetBossAttackTimerBarFillAmount(count / BossAttackPrepTime);
                yield return EnemyTimeline.WaitForSeconds(Time.fixedDeltaTime);
            }

            // The charge flag is cleared before HitToPlayer, so smashes during the attack no
            // longer reach InterruptBoss's interrupt path.
            _isEnraging = false;

            PouSmash.Instance.GamePanelView.DisableBossBars();

            ManageBossShieldVisual(BossShieldStatus.Forming);

            SetAnimationParameters(AnimationParameters.IsEnraging, typeof(bool), false.ToString());

            HitToPlayer();
        }

        public IEnumerator BossCoroutine(float time)
        {
            yield return (EnemyTimeline.WaitForSeconds(time));

            // Starts the charge once the wave's power-up delay has passed.
            EnrageAndAttack(ModifiedDamage);
        }

        /// <summary>
        /// Declares the same signature as the base class's non-virtual method, so calls through a
        /// BaseEnemyBehaviour reference run the base version.
        /// </summary>
        public void NullCoroutine(ref Coroutine coroutine)
        {
            if (coroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(coroutine);
                coroutine = null;
            }
        }

        /// <summary>
        /// Stops any charge still running and hides the bars before firing the Defeat trigger.
        /// </summary>
        public override void PlayVictoryAnimation()
        {
            if (_enrageCoroutine != null)
            {
                StopCoroutine(_enrageCoroutine);
            }
            PouSmash.Instance.GamePanelView.DisableBossBars();
            SetAnimationParameters(AnimationParameters.Defeat, typeof(AnimParam.Trigger), true.ToString());
        }

        /// <summary>
        /// Plays only when effects are switched on and a source is assigned. Effects[effectType]
        /// throws for a missing key, which is why callers check ContainsKey first. Assigning the
        /// clip replaces any effect still playing, and the delay is in samples.
        /// </summary>
        public void PlayBossEffectAudio(AniEffectTypes effectType, ulong delay = 0, bool isLoop = false, float volume = 1.0f)
        {
            if (PouSmash.Instance.AudioController.GetEffectStatus() == EffectStatus.On && BossEffectAudioSource != null)
            {
                BossEffectAudioSource.loop = isLoop;
                BossEffectAudioSource.volume = volume;
                BossEffectAudioSource.clip = Effects[effectType];
                BossEffectAudioSource.Play(delay);
            }
        }

        private void FireAttackStarted()
        {
            if (AttackStarted != null)
            {
                AttackStarted();
            }
        }
    }
}
