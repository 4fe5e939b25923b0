/*
 * Drives an enemy that walks toward the hero's base until it is within shooting range and facing
 * forward, then plays a shoot animation and throws a pooled projectile, or a timed burst of
 * several for a miniboss. Update chooses between walking, attacking and standing still using two
 * flags, onAttackStarted and onAttackEnded; AttackHero and the attack coroutine set them, and
 * OnEnable clears them. Awake adds the AudioSource components that the audio calls share.
 * Subclasses hook in by overriding InitWeapon or AttackHero. Killing the enemy stops the attack
 * coroutine, plays a death animation and recycles the object.
 */
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game.CharacterBehaviours.FirstChakra.BaykokArcher;
using Assets.Scripts.Game.CharacterBehaviours.FirstChakra.WendigoThrower;
using Assets.Scripts.Game.ThrowableBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Game.Views;
using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.Obsadex
{
    /// <summary>
    /// This class handles common features of that throwing behaviours
    /// removed from the base class.
    /// For example Wendigo thrower.
    /// </summary>
    public class StandardThrowerBehaviour : StandardEnemyBehaviour
    {

        //-- FIELDS -----------------------------------------------------------------
        //---------------------------------------------------------------------------

        /// <summary>
        /// Prefab of the weapon that the enemy throws.
        /// </summary>
        public GameObject EnemyWeaponPrefab;

        /// <summary>
        /// Throwable that enemy throws
        /// </summary>
        protected BaseThrowableBehaviour _baseThrowableBehaviour;

        /// <summary>
        /// Whether the attack has started or not.
        /// </summary>
        [HideInInspector] public bool onAttackStarted;

        /// <summary>
        /// Whether the attack has ended or not.
        /// </summary>
        [HideInInspector] public bool onAttackEnded;

        /// <summary>
        /// True while AttackToHeroCoroutine runs; AttackHero checks it so a call made during a
        /// throw does not start a second coroutine.
        /// </summary>
        public bool IsAttackCoroutineWorking;

        /// <summary>
        /// Whether the enemy stops when shooting
        /// or not.
        /// </summary>
        public bool StopWhenShooting;

        /// <summary>
        /// Inspector base range. Awake copies it into _normalShootingDistance, SetEnemyFeatures
        /// re-rolls it around that copy, and OnEnable copies it into _shootingDistance, which
        /// Update actually tests.
        /// </summary>
        public float ShootingDistance = 8;

        /// <summary>
        /// Missiles in a miniboss burst; the loop runs while i is below it, so 5 gives five
        /// missiles. It also shortens the miniboss wind-up by 0.1 s per missile.
        /// </summary>
        public float NumberOfMissiles = 5;

        /// <summary>
        /// Power of the thrown missile.
        /// </summary>
        public float MissilePower;

        /// <summary>
        /// When false, the coroutine neither stops the wind-up sound nor plays the throw sound;
        /// OnEnable does not reset it.
        /// </summary>
        public bool PlayThrowableEffect = true;

        /// <summary>
        /// Optional: every audio call in this class is guarded by a null check, so leaving it unset
        /// silences the enemy.
        /// </summary>
        public ThrowableAudio ThrowableAudio;

        /// <summary>
        /// Range Update compares against, chosen on each enable.
        /// </summary>
        private float _shootingDistance;

        /// <summary>
        /// Inspector value captured before anything changes ShootingDistance, so repeated
        /// SetEnemyFeatures calls randomise around a fixed centre instead of drifting.
        /// </summary>
        private float _normalShootingDistance;

        /// <summary>
        /// Handle of the last attack coroutine, kept so KillEnemyCoroutine can stop it.
        /// </summary>
        private Coroutine _myCoroutine;

        /// <summary>
        /// Extra seconds Update passes to AttackHero; it is added to the wind-up wait.
        /// </summary>
        public float AttackDelay;

        /// <summary>
        /// Added to the projectile's localPosition after it is placed at the thrower's world
        /// position.
        /// </summary>
        public Vector3 ProjectileSpawnOffset;

        /// <summary>
        /// Created in Awake, not assigned in the inspector. Separate sources let one effect be
        /// stopped, as the wind-up is before the throw, without cutting the others.
        /// </summary>
        [HideInInspector]
        public AudioSource BeforeThrowAudioSource;
        [HideInInspector]
        public AudioSource ThrowAudioSource;
        [HideInInspector]
        public AudioSource AfterThrowAudioSource;
        [HideInInspector]
        public AudioSource ThrowableSmashAudioSource;

        //-- UNITY EVENT FUNCTIONS --------------------------------------------------
        //---------------------------------------------------------------------------

        /// <summary>
        /// Awake function called when this object becomes alive
        /// </summary>
        public override void Awake()
        {
            // Read before base.Awake so it holds the unmodified inspector value.
            _normalShootingDistance = ShootingDistance;

            // Added before base.Awake; a subclass that changes volume or looping must do so after
            // calling base.Awake, as WendigoThrowerEnemyBehaviour does.
            BeforeThrowAudioSource = gameObject.AddComponent<AudioSource>();
            BeforeThrowAudioSource.playOnAwake = false;

            ThrowAudioSource = gameObject.AddComponent<AudioSource>();
            ThrowAudioSource.playOnAwake = false;

            AfterThrowAudioSource = gameObject.AddComponent<AudioSource>();
            AfterThrowAudioSource.playOnAwake = false;

            ThrowableSmashAudioSource = gameObject.AddComponent<AudioSource>();
            ThrowableSmashAudioSource.playOnAwake = false;

            // Fallback when no prefab is assigned: the throwable resource named after the enemy
            // type plus "_Missile".
            if (EnemyWeaponPrefab == null)
            {
                EnemyWeaponPrefab = _pouSmash.AssetBundleController.AssetManager.GetThrowableResource(EnemyType + "_Missile");
            }

            base.Awake();
        }

        /// <summary>
        /// Start function called when when the script is enabled.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        ///Start function called when this object becomes alive.
        /// </summary>
        public override void OnEnable()
        {
            //play spawning sound
            if (ThrowableAudio != null)
            {
                // A Couatl miniboss gets its own spawn sound and a different third argument.
                bool isMiniboss = EnemyType == EnemyType.FirstCouatlMiniBoss;
                ThrowableAudio.PlayThrowableEffect((isMiniboss) ? ThrowableAudioTypes.SpawnedCouatlMiniboss : ThrowableAudioTypes.Spawned, BeforeThrowAudioSource, (isMiniboss) ? (ulong)95000 : 0);
            }

            //modify shooting distance on every 40th level of chakra mode
            if (GamePanelView.CurrentGameType == GameTypes.ChakraMode)
            {
                // Levels whose id is a multiple of 40 (40, 80, …) shrink the range to 5; level 41
                // uses ShootingDistance.
                if (PouSmash.Instance.LevelController.CurrentLevel.id % 40 == 0)
                {
                    _shootingDistance = 5;
                }
                else
                {
                    _shootingDistance = ShootingDistance;
                }

            }
            else
            {
                _shootingDistance = ShootingDistance;
            }

            // Flags are cleared after the base enable so a recycled enemy whose last life ended
            // mid-attack starts out walking.
            base.OnEnable();

            IsAttackCoroutineWorking = false;
            onAttackStarted = false;
            onAttackEnded = false;
        }

        /// <summary>
        /// Update function called when every frame.
        /// </summary>
        public override void Update()
        {
            // onAttackStarted is only cleared in OnEnable, so each life attacks at most once.
            // After the attack starts, the enemy keeps moving if the throw has finished or
            // StopWhenShooting is off; otherwise it stands still.
            if (!onAttackStarted)
            {
                // Vector2 distance ignores z.
                float distance = Vector2.Distance(transform.position, PouSmash.Instance.GamePanelView.BaseTransform.position);
                // A backward-facing enemy within range keeps walking instead of attacking.
                if (distance <= _shootingDistance && EnemyDirection == DirectionTypes.Forward)
                {
                    AttackHero(AttackDelay);
                }
                else
                {
                    Move();
                }
            }
            else if (onAttackEnded || !StopWhenShooting)
            {
                Move();
            }
        }

        //-- EnemyPool FUNCTIONS ----------------------------------------------------
        //---------------------------------------------------------------------------

        /// <summary>
        /// Sets the features that unique to each enemy e.g movement speed, number of kill points, life points
        /// </summary>
        public override void SetEnemyFeatures()
        {
            // Float range around the Awake value: for 8 the new range lies between 7 and 9.
            ShootingDistance = UnityEngine.Random.Range(_normalShootingDistance - 1, _normalShootingDistance + 1);
            IsAttackCoroutineWorking = false;
            onAttackEnded = false;
            base.SetEnemyFeatures();
        }

        //-- CUSTOM FUNCTIONS -------------------------------------------------------
        //---------------------------------------------------------------------------

        /// <summary>
        /// Initialise the weapon that throws during shooting frame.
        /// </summary>
        public virtual void InitWeapon()
        {
            //weapon is instantiated.
            var missile = ObjectPoolManager.Spawn(EnemyWeaponPrefab, PouSmash.Instance.GamePanelView.EnemySpawnContainer, transform.position);
            // Placed at the thrower's world position first, then shifted in the container's local
            // space.
            missile.transform.position = transform.position;
            missile.transform.localPosition += ProjectileSpawnOffset;
            // Clears rotation; for a miniboss, SetArrowTargetAndRotation sets it later.
            missile.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            _baseThrowableBehaviour = missile.GetComponent<BaseThrowableBehaviour>();
            _baseThrowableBehaviour.StandardThrowerBehaviour = this;
            // Trigger during set-up; the coroutine makes it solid again after activation.
            _baseThrowableBehaviour.GetComponent<BoxCollider2D>().isTrigger = true;
            // Power is truncated to int, so 7.9 becomes 7.
            _baseThrowableBehaviour.SetWeaponFeatures((int)MissilePower, 3f);

            if (ThrowableAudio != null)
            {
                ThrowableAudio.PlayThrowableEffect(ThrowableAudioTypes.AfterThrow, AfterThrowAudioSource);
            }

            PouSmash.Instance.GamePanelView.SpawnedThrowables.Add(_baseThrowableBehaviour);
            // The missile is left inactive and registered; the caller must activate it and set
            // IsMoving to launch it.
            missile.SetActive(false);
        }

        /// <summary>
        /// Throw the weapon towards to hero.
        /// </summary>
        public virtual void AttackHero(float delay = 0)
        {
            // Returns without setting onAttackStarted, so Update keeps moving the enemy.
            if (EnemyDirection != DirectionTypes.Forward)
            {
                return;
            }

            onAttackStarted = true;

            if (!IsAttackCoroutineWorking)
            {
                // The miniboss flag is fixed when the coroutine starts.
                _myCoroutine = MELRETRACoroutineController.StartChildCoroutine(AttackToHeroCoroutine(IsMiniBoss, delay));
            }
        }

        /// <summary>
        /// With this coroutine, enemy moves towards to the hero and throws weapon.
        /// </summary>
        protected virtual IEnumerator AttackToHeroCoroutine(bool isMiniBoss = false, float delay = 0)
        {
            IsAttackCoroutineWorking = true;

            if (StopWhenShooting)
            {
                StopMovement();
            }

            EnemyMoveAnimator.SetTrigger("Shoot");
            if (isMiniBoss)
            {
                // Wind-up is the clip length over its speed multiplier, less 0.1 s per missile,
                // plus delay. A 1.5 s clip at multiplier 1 with 5 missiles and no delay waits 1.0
                // s, so the 0.5 s burst ends near the clip's end.
                yield return EnemyTimeline.WaitForSeconds(EnemyAnimations.GetAnimationData("Shoot").AnimationClip.length / EnemyAnimations.GetAnimationData("Shoot").AnimationSpeedMultiplier - 0.1f * NumberOfMissiles + delay);
            }
            else
            {
                yield return EnemyTimeline.WaitForSeconds(EnemyAnimations.GetAnimationData("Shoot").AnimationClip.length / EnemyAnimations.GetAnimationData("Shoot").AnimationSpeedMultiplier + delay);
            }

            if (ThrowableAudio != null && PlayThrowableEffect)
            {
                ThrowableAudio.StopThrowableEffect(ThrowableAudioTypes.BeforeThrow, BeforeThrowAudioSource);
                ThrowableAudio.PlayThrowableEffect(ThrowableAudioTypes.Throw, ThrowAudioSource, 1);
            }

            // Miniboss: each missile is set up, aimed at a random target, launched and made solid,
            // 0.1 s apart.
            if (isMiniBoss)
            {
                for (int i = 0; i < NumberOfMissiles; i++)
                {
                    InitWeapon();
                    _baseThrowableBehaviour.IsTargetedRandomly = true;
                    _baseThrowableBehaviour.SetArrowTargetAndRotation();
                    _baseThrowableBehaviour.gameObject.SetActive(true);
                    _baseThrowableBehaviour.IsMoving = true;
                    _baseThrowableBehaviour.GetComponent<BoxCollider2D>().isTrigger = false;

                    yield return EnemyTimeline.WaitForSeconds(0.1f);
                }
                
            }
            else
            {
                // Otherwise a single missile is launched without random targeting.
                InitWeapon();
                _baseThrowableBehaviour.gameObject.SetActive(true);
                _baseThrowableBehaviour.IsMoving = true;
            }

            if (StopWhenShooting)
            {
                // Restores speed, scaled by the default slow factor while the SlowGame spell is
                // active, otherwise by 1.
                SetMovementSpeed(0, Enemy.EnemyMovementSpeed, _pouSmash.GamePanelView.CheckIfSpellIsActive(PlayerSpellTypes.SlowGame) ? TempConstants.DEFAULT_SLOW_FACTOR : 1);
            }
            // Acts on the last missile only.
            _baseThrowableBehaviour.GetComponent<BoxCollider2D>().isTrigger = false;
            IsAttackCoroutineWorking = false;
            // Lets Update resume calling Move.
            onAttackEnded = true;
        }

        /// <summary>
        /// Tries to destroy enemy when shot by slingshot.
        /// </summary>
        public override IEnumerator KillEnemyCoroutine(HitTypes hitType)
        {
            // Set first so other code sees the enemy as dead while the death animation plays.
            IsDead = true;

            UnFreeze();

            if (_gamePanelView.SpawnedEnemiesDict.ContainsKey(EnemyId))
            {
                _gamePanelView.SpawnedEnemiesDict.Remove(EnemyId);
            }

            // Stops the attack so no missile is thrown after death.
            if (_myCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_myCoroutine);
            }

            //if wendigo thrower is killed during projectile being thrown
            if (_baseThrowableBehaviour != null && !_baseThrowableBehaviour.IsMoving)
            {
                MELRETRACoroutineController.StopChildCoroutine(_myCoroutine);
                IsAttackCoroutineWorking = false;
                onAttackEnded = true;
            }

            // Skill kills play a separate death animation.
            if (hitType == HitTypes.Skill)
            {
                EnemyMoveAnimator.SetBool("IsSkillDead", true);
                yield return EnemyTimeline.WaitForSeconds(EnemyAnimations.GetActualAnimationWaitTime("SkillDie"));
            }
            else
            {
                EnemyMoveAnimator.SetBool("IsDead", true);
                yield return EnemyTimeline.WaitForSeconds(EnemyAnimations.GetActualAnimationWaitTime("Die"));
            }

            // Kill counters rise only after the death animation wait completes.
            _gamePanelView.TotalKilledEnemyCountInLevel++;
            _gamePanelView.TotalKilledEnemyCountInWave++;

            FireEnemyDeathCompleted();
            ObjectPoolManager.Recycle(gameObject);
        }

        //-- CALLBACK HANDLERS --------------------------------------------------
        //-----------------------------------------------------------------------
    }
}
