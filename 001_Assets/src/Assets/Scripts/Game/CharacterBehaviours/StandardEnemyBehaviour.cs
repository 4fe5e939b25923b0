/*
 * Drives one pooled enemy from spawn to recycle. Awake builds its own Chronos Timeline on the
 * global "Enemy" clock and two smash AudioSources; SetEnemyFeatures resets state and works out the
 * walking speed on each reuse; Update sorts and moves the enemy; TakeDamage decides whether a hit
 * kills. A killing hit awards chi in story mode, fires the death-started event, may drop loot and
 * hands off to KillEnemyCoroutine, which plays the death animation on the enemy clock, settles the
 * civilian or enemy bookkeeping and returns the object to the pool. Freeze, UnFreeze and the melt
 * coroutine share IceBlock and the IsStop and IsFrozen flags. The pause and focus handlers share
 * _lastSpeed to halt and restore the animator, and OnEnable and OnDisable pair up the static event
 * subscriptions.
 */
using System;
using System.Collections;
using System.Linq;
using PouSmashLibrary.Data.Helpers;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Chronos;
using PouSmashLibrary.Data.Helpers.Enums;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Game.CharacterBehaviours
{
    public class StandardEnemyBehaviour : BaseEnemyBehaviour
    {

        #region DECLERATION

        public EnemyAnimations EnemyAnimations;
        [HideInInspector] public AudioSource SmashAudioSource;

        [HideInInspector] public AudioSource SmashAudioSource2;

        
        /// <summary>
        /// Compared against an integer draw from 1 to 99 in TakeDamage, so a value of 10 drops loot
        /// on 9 of the 99 outcomes; endless mode uses _survivalDropChance instead.
        /// </summary>
        public float DropChance;

        public AudioClip SmashAudioClip;
        public AudioClip SmashAudioClip2;
        /// <summary>
        /// Cleared in Awake and OnEnable; when set, a story-mode kill multiplies its chi reward by
        /// 1.2.
        /// </summary>
        public bool ComboHappened;
        public bool IsMiniBoss;
        public int SmashCountRequiredToKill;
        /// <summary>
        /// Created in Awake; every wait in this class runs on its clock, so slowing or pausing the
        /// Enemy global clock stretches freezes, melts, health-bar animation and death delays
        /// together.
        /// </summary>
        public Timeline EnemyTimeline;
        public int EnemyIndex;
        /// <summary>
        /// Keeps Freeze from stacking a second ice block; cleared by UnFreeze and SetEnemyFeatures.
        /// </summary>
        protected bool IsFrozen;
        /// <summary>
        /// Refilled from the enemy data in SetEnemyFeatures and lowered by 100 per hit; it can go
        /// below zero, which the health-bar coroutine clamps to 0.
        /// </summary>
        protected int _currentHealth;
        /// <summary>
        /// Endless-mode drop threshold: a 1 to 99 draw below 20 drops loot, so 19 of the 99
        /// outcomes drop.
        /// </summary>
        private int _survivalDropChance = 20;

        //-- Mini Boss Bar Declerations --
        protected MiniBossBar _miniBossBar;
        protected GameObject _miniBossBarObject;

        //-- Enemy Death Declerations --
        protected Coroutine _killEnemyCoroutine;

        /// <summary>
        /// Animator speed saved before a pause or a focus loss and written back on resume; OnEnable
        /// also captures it.
        /// </summary>
        protected float _lastSpeed;
        /// <summary>
        /// Pooled ice visual parented to this enemy while it is frozen; set back to null once the
        /// melt coroutine recycles it.
        /// </summary>
        protected GameObject IceBlock;


        #endregion

        #region ENCAPSULATIONS

        /// <summary>
        /// When false, Smash hits are ignored and Freeze does nothing; Awake, OnEnable and
        /// SetEnemyFeatures set it back to true.
        /// </summary>
        public bool IsKillableBySmash { get; set; }

        public int _spawnPosition { get; set; }

        #endregion
        #region MONO BEHAVIOURS

        /// <summary>
        /// Builds the per-instance components once; because the object is pooled, per-spawn state
        /// is reset later in OnEnable and SetEnemyFeatures.
        /// </summary>
        public override void Awake()
        {
            ComboHappened = false;

            IsKillableBySmash = true;

            // The timeline follows the shared "Enemy" global clock rather than a local one, so all
            // enemies can be slowed or paused through that one key; rewinding is turned off.
            EnemyTimeline = gameObject.AddComponent<Timeline>();
            EnemyTimeline.mode = TimelineMode.Global;
            EnemyTimeline.globalClockKey = "Enemy";
            EnemyTimeline.rewindable = false;

            SmashAudioSource = gameObject.AddComponent<AudioSource>();
            SmashAudioSource2 = gameObject.AddComponent<AudioSource>();

            SmashAudioSource.clip = SmashAudioClip;
            SmashAudioSource2.clip = SmashAudioClip2;
            SmashAudioSource.playOnAwake = false;
            SmashAudioSource2.playOnAwake = false;
            SmashAudioSource.volume = 1f;
            SmashAudioSource2.volume = 1f;
            // Starts muted when effects are off; later changes arrive through the
            // EffectStatusIsChangedEvent handler that OnEnable subscribes.
            SmashAudioSource.mute = _pouSmash.AudioController.GetEffectStatus() == EffectStatus.Off;
            SmashAudioSource2.mute = _pouSmash.AudioController.GetEffectStatus() == EffectStatus.Off;

            // Health, speed, hit power and chi all come from this entry, so EnemyType must be set
            // before Awake runs.
            Enemy = _pouSmash.Enemies[EnemyType];

            RuntimeAnimatorController = EnemyMoveAnimator.runtimeAnimatorController;
            SelectColliderType(ColliderType);

            // Only mini bosses look for a MiniBossBar child; GetComponentInChildren returns null
            // when none exists, so .gameObject would throw, and ordinary enemies keep both bar
            // fields null, which the later IsMiniBoss checks rely on.
            if (IsMiniBoss)
            {
                _miniBossBarObject = GetComponentInChildren<MiniBossBar>().gameObject;
                _miniBossBar = GetComponentInChildren<MiniBossBar>();
            }
        }

        private void AudioControllerOnEffectStatusIsChangedEvent(EffectStatus effectStatus)
        {
            SmashAudioSource.mute = effectStatus == EffectStatus.Off;
            SmashAudioSource2.mute = effectStatus == EffectStatus.Off;
        }


        public override void Start()
        {
        }


        public override void Update()
        {
            // Sorting order is the negated y position in hundredths, so enemies lower on screen
            // draw in front: y = 1.5 gives -150 and y = -2 gives 200.
            EnemySpriteRenderer.sortingOrder = -(int)(transform.position.y * 100);
            Move();
        }

        /// <summary>
        /// Runs on each reuse from the pool. It turns the animator back on after a freeze, hides
        /// any leftover ice block and subscribes the handlers that OnDisable removes.
        /// </summary>
        public override void OnEnable()
        {
            EnemyMoveAnimator.enabled = true;
            ComboHappened = false;
            if (IceBlock != null)
            {
                IceBlock.SetActive(false);
                IceBlock.GetComponent<Animator>().ResetTrigger("IsMelting");
            }
            GamePanelView.GamePausedEvent += GamePanelViewOnGamePausedEvent;
            AudioController.EffectStatusIsChangedEvent += AudioControllerOnEffectStatusIsChangedEvent;
            AudioController.EffectsVolumeAreChanged += AudioControllerOnEffectsVolumeAreChangedEvent;

            IsKillableBySmash = true;

            _lastSpeed = EnemyMoveAnimator.speed;
        }

        public override void OnDisable()
        {
            GamePanelView.GamePausedEvent -= GamePanelViewOnGamePausedEvent;
            AudioController.EffectStatusIsChangedEvent -= AudioControllerOnEffectStatusIsChangedEvent;
            AudioController.EffectsVolumeAreChanged -= AudioControllerOnEffectsVolumeAreChangedEvent;
            // Stops a death sequence cut short by disabling, so it cannot later count or recycle
            // an object that has already been reused.
            if (_killEnemyCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_killEnemyCoroutine);
                _killEnemyCoroutine = null;
            }
        }

        /// <summary>
        /// Saves the current animator speed before zeroing it, so resuming restores whatever speed
        /// was in effect rather than a fixed 1.
        /// </summary>
        protected void GamePanelViewOnGamePausedEvent(bool isGamePaused)
        {
            if (isGamePaused)
            {
                _lastSpeed = EnemyMoveAnimator.speed;
                EnemyMoveAnimator.speed = 0;
            }
            else
            {
                EnemyMoveAnimator.speed = _lastSpeed;
            }
        }

        /// <summary>
        /// Bu sınıfın içinde Coroutine varsa ve bu Coroutine'lerin speed animatorden geliyorsa, oyun backgroundda bekletildiği zaman bunlar düzgün çalışmıyorlar.
        /// Bu Coroutine'lerin pause edilmesi ve daha sonra tekrar resume edilebilmesi için IOS ve Android pause edilmesi için ayrı bir implementation yapıldı.
        /// </summary>
        public void OnApplicationFocus(bool hasFocus)
        {
            // Both branches skip when the Enemy clock is already paused, leaving the animator
            // speed and _lastSpeed untouched.
            if (hasFocus == false)
            {
                if (EnemyTimeline.clock.paused == false)
                {
                    _lastSpeed = EnemyMoveAnimator.speed;
                    EnemyMoveAnimator.speed = 0;
                }
            }
            else
            {
                if (EnemyTimeline.clock.paused == false)
                {
                    EnemyMoveAnimator.speed = _lastSpeed;
                }
            }
        }

        #endregion

        #region ENEMY FEATURES

        public override void Move()
        {
            // Returns early when the enemy is dead, stopped (for example frozen) or the game is
            // paused.
            if (IsDead || IsStop || _pouSmash.GamePanelView.IsGamePaused)
                return;

            // The y speed is negated, so a positive WalkSpeedY moves the enemy down the screen; x
            // is applied as it is.
            transform.Translate((float)WalkSpeedX * Time.deltaTime, (float)WalkSpeedY * Time.deltaTime * -1,0);

            float distance = Vector2.Distance(
                (Vector2)transform.position,
                (Vector2)PouSmash.Instance.GamePanelView.EnemyPositionDetector.position
            );

            // This check runs on every moving frame, so the event fires again on each frame the
            // enemy stays within 0.2 world units of the detector.
            if (distance <= 0.2f)
            {
                FireEnemyPassedBorderEvent();
            }
        }

        /// <summary>
        /// Zeroes both speeds without setting IsStop, so Move keeps running and still performs the
        /// border check.
        /// </summary>
        public void StopMovement()
        {
            WalkSpeedX = 0;
            WalkSpeedY = 0;
        }

        /// <summary>
        /// Re-initialises a pooled enemy for a new spawn. Speeds are set before the animation
        /// multipliers, and health is refilled from the enemy data, so a reused mini boss starts at
        /// full health.
        /// </summary>
        public virtual void SetEnemyFeatures()
        {
            IsDead = false;
            _killEnemyCoroutine = null;
            IsFrozen = false;
            IsStop = false;
            IsKillableBySmash = true;

            EnemyMoveAnimator.SetBool("IsDead", false);
            EnemyMoveAnimator.SetBool("IsSkillDead", false);
            EnemyMoveAnimator.SetBool("IsSpellDead", false);

            SetColliderStatus(true);

            if (IsMiniBoss)
            {
                _miniBossBarObject.SetActive(true);
            }

            SetAnimationSpeed(1f);
            // While the FreezeEnemy spell is active, new spawns walk at half speed.
            if (_gamePanelView.ActiveSpells.Contains(PlayerSpellTypes.FreezeEnemy))
            {
                SetEnemyMovement(.5f);
            }
            else
            {
                SetEnemyMovement();
            }
            SetAnimationSpeedParameters();

            _currentHealth = Enemy.EnemyHealth;

            //Direction bilgisi animatöre veriliyor
            EnemyMoveAnimator.SetInteger("Direction", (int)EnemyDirection);

            // Animasyonun başlama frame'i randomize edilerek enemyler arasındaki paralel çalışmanın önüne geçiliyor.
            RandomizeStartingAnimationFrame(EnemyDirection);


        }

        /// <summary>
        /// Writes one float parameter per entry, named after the animation plus
        /// "AnimationSpeedMultiplier"; an entry named "Die" sets "DieAnimationSpeedMultiplier".
        /// </summary>
        public virtual void SetAnimationSpeedParameters()
        {
            foreach (EnemyAnimations.AnimationDataType animationData in EnemyAnimations.AnimationData)
            {
                EnemyMoveAnimator.SetFloat(
                    animationData.AnimationName + "AnimationSpeedMultiplier",
                    animationData.AnimationSpeedMultiplier);
            }
        }

        

        /// <summary>
        /// Scales both components by multiplier. Outside the Prd environment both are also
        /// multiplied by the debug multiplier, so a debug value of 2 doubles x and y.
        /// </summary>
        public virtual void SetMovementSpeed(double x, double y, float multiplier = 1f)
        {
            WalkSpeedX = x * multiplier;
            WalkSpeedY = y * multiplier;

            if (ClientEnvironmentController.Instance.ClientEnvironment != ClientEnvironment.Prd)
            {
                WalkSpeedX *= _pouSmash.GamePanelView.DebugSpeedMultiplier;
                WalkSpeedY *= _pouSmash.GamePanelView.DebugSpeedMultiplier;
            }
        }

        /// <summary>
        /// Story mode takes the level's per-enemy mf coefficient (1.0 when there is none), Endless
        /// asks the survival manager, and other modes use 1.0. That factor scales only the forward
        /// component. With movement speed 1.0, mf 1.5 and speedFactor 0.5, Down gives y 0.75; Left
        /// gives x 0.75 and y (1.0 - 0.3) * 0.5 = 0.35; Right gives the same with x -0.75.
        /// </summary>
        public virtual void SetEnemyMovement(float speedFactor = 1.0f)
        {
            double movementSpeedFactor;
            if (GamePanelView.CurrentGameType == GameTypes.Story)
            {
                if (Enemy != null && _pouSmash.LevelController.EnemyCoefficients.ContainsKey(Enemy.EnemyId))
                {
                    movementSpeedFactor = _pouSmash.LevelController.EnemyCoefficients[Enemy.EnemyId].mf;
                }
                else
                {
                    movementSpeedFactor = 1.0;
                }
            }
            else if (GamePanelView.CurrentGameType == GameTypes.Endless)
            {
                movementSpeedFactor = PouSmash.Instance.GamePanelView.SurvivalManager.GetMovementSpeedFactor(true);
            }
            else
            {
                movementSpeedFactor = 1.0;
            }

            double _actualMovementSpeed = Enemy.EnemyMovementSpeed * movementSpeedFactor;

            // Any direction other than these three leaves the previous speeds in place.
            switch (EnemyDirection)
            {
                case DirectionTypes.Down:
                    SetMovementSpeed(
                        x: 0,
                        y: _actualMovementSpeed * speedFactor);
                    break;
                case DirectionTypes.Left:
                    SetMovementSpeed(
                        x: _actualMovementSpeed * speedFactor,
                        y: (Enemy.EnemyMovementSpeed - 0.3f) * speedFactor);
                    break;
                case DirectionTypes.Right:
                    SetMovementSpeed(
                        x: -_actualMovementSpeed * speedFactor,
                        y: (Enemy.EnemyMovementSpeed - 0.3f) * speedFactor);
                    break;
            }
        }

        public virtual void SetEnemyRotation()
        {
            // no content
        }

        public void SetAnimationSpeed(float speed)
        {
            EnemyMoveAnimator.speed = speed;
        }

        /// <summary>
        /// Down plays the RunDown state on layer 0. Left and Right play the state named after layer
        /// 0, and layer -1 lets the Animator use the first layer that holds it; normalised time is
        /// drawn from 0 to 1.
        /// </summary>
        protected virtual void RandomizeStartingAnimationFrame(DirectionTypes direction)
        {
            float randomValue = Random.Range(0, 1.0f);

            switch (direction)
            {
                case DirectionTypes.Down:
                    EnemyMoveAnimator.Play("RunDown", 0, randomValue);
                    break;
                case DirectionTypes.Left:
                    EnemyMoveAnimator.Play(EnemyMoveAnimator.GetLayerName(0),
                        -1, randomValue);
                    break;
                case DirectionTypes.Right:
                    EnemyMoveAnimator.Play(EnemyMoveAnimator.GetLayerName(0),
                        -1, randomValue);
                    break;
                default:
                    Debug.LogError("Something has gone wrong randomizing animation frame!!");
                    break;
            }
        }
        /// <summary>
        /// Only the x speed flips and the y speed is kept. The Direction parameter becomes 1 for
        /// Left and 2 for any other value passed in. SetEnemyRotation, empty here, runs only for
        /// enemies that are actually friends.
        /// </summary>
        public virtual void TurnOppositeDirection(DirectionTypes directionType)
        {
            WalkSpeedX *= -1;
            
            EnemyDirection = directionType;

            
            if (IsActuallyFriend)
            {
                SetEnemyRotation();
            }
            
            
            if (directionType == DirectionTypes.Left)
            {
                EnemyMoveAnimator.SetInteger("Direction", 1);

            }
            else
            {
                EnemyMoveAnimator.SetInteger("Direction", 2);
                
            }
        }
        /// <summary>
        /// Ignored while the enemy is already frozen or cannot be killed by a smash. Otherwise it
        /// spawns the ice block as a child at the enemy's position, halts Move through IsStop,
        /// disables the animator and schedules the melt on the enemy clock.
        /// </summary>
        public void Freeze(float time)
        {
            if (IsFrozen || !IsKillableBySmash) return;

            IceBlock = ObjectPoolManager.Spawn(
                _pouSmash.AssetBundleController.AssetManager.GetMiscResource("IceBlock"),
                gameObject.transform,
                gameObject.transform.position,
                Quaternion.identity);

            if (!IceBlock.activeInHierarchy)
            {
                IceBlock.SetActive(true);
            }

            IsStop = true;
            IsFrozen = true;
            EnemyMoveAnimator.enabled = false;

            // Started with the component's own StartCoroutine, so it stops if this object is
            // disabled before the time runs out.
            StartCoroutine(FreezeCoroutine(time));
        }

        /// <summary>
        /// Clears the flags and re-enables the animator at once, while the melt runs as a separate
        /// coroutine on the controller; when IceBlock is already null, that coroutine ends
        /// immediately.
        /// </summary>
        public void UnFreeze()
        {
            MELRETRACoroutineController.StartChildCoroutine(UnfreezeCoroutine());

            IsFrozen = false;
            IsStop = false;
            if (!EnemyMoveAnimator.enabled)
            {
                EnemyMoveAnimator.enabled = true;
            }
        }
        /// <summary>
        /// After time seconds on the enemy clock it waits for the whole melt and then calls
        /// UnFreeze; by then IceBlock is null, so UnFreeze only resets the flags and the animator.
        /// </summary>
        public IEnumerator FreezeCoroutine(float time)
        {
            yield return EnemyTimeline.WaitForSeconds(time);
            if (IceBlock != null)
            {
                yield return StartCoroutine(UnfreezeCoroutine());
            }

            UnFreeze();
        }

        /// <summary>
        /// Triggers the melt animation, waits 1.3 seconds on the enemy clock, then hides and
        /// recycles the block; the Animator is held in a local variable so its trigger can still be
        /// reset after the wait.
        /// </summary>
        public IEnumerator UnfreezeCoroutine()
        {
            if (IceBlock != null)
            {
                var IceBlockAnimator = IceBlock.GetComponent<Animator>();
                IceBlockAnimator.SetTrigger("IsMelting");

                yield return EnemyTimeline.WaitForSeconds(1.3f);

                if (IceBlock != null)
                {
                    IceBlock.SetActive(false);
                }
                IceBlockAnimator.ResetTrigger("IsMelting");
                ObjectPoolManager.Recycle(IceBlock);
                IceBlock = null;
            }
        }

        #endregion

        #region BASE BEHAVIOURS

        /// <summary>
        /// A hostile enemy plays the aura hit sound and does damage through both HitToEnemy and
        /// HitToHero. A friend counts as rescued: it is recycled, marked dead and removed from the
        /// spawned dictionary without firing the death events.
        /// </summary>
        public virtual void EnteredBaseArea()
        {
            if (!IsActuallyFriend)
            {
                _pouSmash.AudioController.PlayEnemyHitAuraAudio();
                _gamePanelView.HitToEnemy(this, HitTypes.Target);
                HitToHero();
            }
            else
            {
                _pouSmash.AudioController.PlayCivilianRescueAudio();
                ObjectPoolManager.Recycle(gameObject);
                IsDead = true;
                if (_gamePanelView.SpawnedEnemiesDict.ContainsKey(EnemyId))
                {
                    _gamePanelView.SpawnedEnemiesDict.Remove(EnemyId);
                }
            }
        }


        /// <summary>
        /// Same as the overload without parameters, plus the aura damage effect at the given
        /// contact point and normal.
        /// </summary>
        public virtual void EnteredBaseArea(Vector3 hitPosition, Vector3 hitNormal)
        {
            if (!IsActuallyFriend)
            {
                _pouSmash.AudioController.PlayEnemyHitAuraAudio();
                _pouSmash.CommonUiController.BaseHealthController.PlayAuraDamageEffect(hitPosition, hitNormal);
                _gamePanelView.HitToEnemy(this, HitTypes.Target);
                HitToHero();
            }
            else
            {
                _pouSmash.AudioController.PlayCivilianRescueAudio();
                ObjectPoolManager.Recycle(gameObject);
                IsDead = true;
                if (_gamePanelView.SpawnedEnemiesDict.ContainsKey(EnemyId))
                {
                    _gamePanelView.SpawnedEnemiesDict.Remove(EnemyId);
                }
            }
        }

        /// <summary>
        /// Hostile enemies lower shield health by their hit power; friends are recycled and marked
        /// dead.
        /// </summary>
        public virtual void HitToShield()
        {
            if (!IsActuallyFriend)
            {
                _pouSmash.AudioController.PlayEnemyHitAuraAudio();
                PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(Enemy.EnemyHitPower);
                _gamePanelView.HitToEnemy(this, HitTypes.Target);
            }
            else
            {
                ObjectPoolManager.Recycle(gameObject);
                IsDead = true;
            }
        }

        public void HitToHero()
        {
            _gamePanelView.BaseHeroBehaviour.Hit(Enemy.EnemyHitPower);
        }

        #endregion

        #region ENEMY DEATH

        /// <summary>
        /// Returns true only when the hit kills. Any non-Smash hit kills outright, while each Smash
        /// hit subtracts 100 and kills at zero or below, so EnemyHealth 300 needs three smashes.
        /// Hits on dead enemies, and Smash hits on enemies that cannot be smashed, return false and
        /// change nothing.
        /// </summary>
        public virtual bool TakeDamage(HitTypes hitType)
        {
            if (IsDead)
            {
                return false;
            }

            if (hitType == HitTypes.Smash && !IsKillableBySmash)
            {
                return false;
            }

            // The sound is chosen in this order: civilians use the shared civilian sound,
            // Enemy_030 plays both clips together with the first at 0.6 volume, enemies with a
            // second clip pick one of the two at random, and the rest play the first clip.
            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                SmashAudioSource.mute = false;
                SmashAudioSource2.mute = false;
                if (IsActuallyFriend)
                {
                    _pouSmash.AudioController.PlayCivilianSmashAudio();
                }
                else if (EnemyType == EnemyType.Enemy_030 && SmashAudioSource != null && SmashAudioSource2 != null && SmashAudioClip != null && SmashAudioClip2 != null)
                {
                    SmashAudioSource.volume = 0.6f;
                    SmashAudioSource.Play();
                    SmashAudioSource2.Play();
                }
                else if (SmashAudioSource2 != null && SmashAudioClip2 != null)
                {
                    // The integer Random.Range excludes its upper bound, so r is 1 or 2 with equal
                    // odds.
                    var r = Random.Range(1, 3);
                    if (r == 1)
                    {                        
                        SmashAudioSource.clip = SmashAudioClip;
                        SmashAudioSource.Play();
                    }
                    else
                    {
                        SmashAudioSource2.clip = SmashAudioClip2;
                        SmashAudioSource2.Play();
                    }
                }
                else if (SmashAudioSource != null && SmashAudioSource.clip != null)
                {
                    SmashAudioSource.clip = SmashAudioClip;
                    SmashAudioSource.playOnAwake = false;
                    SmashAudioSource.mute = false;
                    SmashAudioSource.volume = 1f;
                    SmashAudioSource.Play();
                }
            }

            _currentHealth -= 100;

            if (IsMiniBoss)
            {
                // The bar animation runs on the controller with lerp smoothing, not on this
                // component, and stops on its own once IsDead is set.
                MELRETRACoroutineController.StartChildCoroutine(
                    IncreaseOrDecreaseEnemyHealthCoroutine(
                        100,
                        TempConstants.WAVE_INDICATOR_LERP_DELTA,
                        false,
                        true
                        ));
            }

            if (_currentHealth <= 0 || hitType != HitTypes.Smash)
            {
                if (IsMiniBoss)
                {
                    _miniBossBarObject.SetActive(false);
                }

                SetAnimationSpeed(1f);

                SetColliderStatus(false);

                if (GamePanelView.CurrentGameType == GameTypes.Story)
                {
                    // The combo factor is 0.1 per full ten combo, so a combo of 27 gives 0.2 and a
                    // chi of 50 becomes 60. Replaying a level at or below the highest one reached
                    // pays a fifth (60 / 5 = 12). A multi-kill or a combo adds 20% (14.4), which
                    // rounds to 14.
                    float comboFactor =
                        Mathf.Floor((float)(_pouSmash.GamePanelView.SmashController.ComboCount / 10)) * 0.1f;
                    double actualChiAmount;

                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= _pouSmash.LevelController.CurrentLevel.id)
                        actualChiAmount = comboFactor > 0
                            ? (int)(Enemy.EnemyChiAmount * (1 + comboFactor)) / 5
                            : Enemy.EnemyChiAmount / 5;
                    else
                        actualChiAmount =
                            comboFactor > 0 ? (int)(Enemy.EnemyChiAmount * (1 + comboFactor)) : Enemy.EnemyChiAmount;


                    if (_pouSmash.GamePanelView.SmashController.KilledMoreThanOneEnemiesInOnce || ComboHappened)
                        actualChiAmount = actualChiAmount * 1.2f;

                    _pouSmash.ChiEnergyController.IncreaseChiEnergy((int)Math.Round(actualChiAmount), true, true, false, false);
                }

                // Death-started fires before the kill coroutine begins; the handle is kept so
                // OnDisable can stop it.
                FireEnemyDeathStarted();
                _killEnemyCoroutine = MELRETRACoroutineController.StartChildCoroutine(KillEnemyCoroutine(hitType));

                // Loot can drop only from Smash kills of hostile enemies, and only once the
                // tutorial is at step 5 or later.
                if (hitType == HitTypes.Smash &&
                    (int)_pouSmash.TutorialManager.CurrentTutorialStep >= 5 &&
                    !IsActuallyFriend)
                {
                    // The integer Random.Range(1, 100) gives 1 to 99; endless mode uses the fixed
                    // threshold of 20 and other modes use DropChance.
                    var isDropped = GamePanelView.CurrentGameType == GameTypes.Endless
                        ? Random.Range(1, 100) < _survivalDropChance
                        : Random.Range(1, 100) < DropChance;
                    if (isDropped)
                    { 
                        SpawnLoot();
                    }
                }
                

                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the bar fill toward current health over EnemyHealth, clamped so negative health
        /// targets 0. It takes one step per fixed delta time on the enemy clock and exits as soon
        /// as the enemy dies. When health 300 drops to 200, the target is about 0.667.
        /// </summary>
        public IEnumerator IncreaseOrDecreaseEnemyHealthCoroutine(double healthChangeAmount,
            float delta, bool isIncreasing = false, bool useLerp = false)
        {
            double targetHealth = _currentHealth;

            if (targetHealth < 0)
            {
                targetHealth = 0;
            }
            // Lerp only approaches its target, so the smoothed loop needs the 0.002 margin to end;
            // stepping by delta moves past the target and needs no margin.
            float epsilon;
            if(!useLerp)
            {
                epsilon = 0f;
            }
            else
            {
                epsilon = 0.002f;
            }
            
            
            if (isIncreasing == false)
            {
                while (_miniBossBar.MiniBossHitPointsImage.fillAmount >= (targetHealth / Enemy.EnemyHealth + epsilon))
                {
                    if (IsDead) yield break;

                    if (useLerp)
                    {
                        _miniBossBar.MiniBossHitPointsImage.fillAmount = Mathf.Lerp(
                            _miniBossBar.MiniBossHitPointsImage.fillAmount,
                            (float)(targetHealth / Enemy.EnemyHealth),
                            delta);
                    }
                    else
                    {
                        _miniBossBar.MiniBossHitPointsImage.fillAmount -= delta;
                    }
                    yield return EnemyTimeline.WaitForSeconds(EnemyTimeline.fixedDeltaTime);
                }
            }
            else
            {
                while (_miniBossBar.MiniBossHitPointsImage.fillAmount <= (targetHealth / Enemy.EnemyHealth - epsilon))
                {
                    if (IsDead) yield break;
                    
                    if (useLerp)
                    {
                        _miniBossBar.MiniBossHitPointsImage.fillAmount = Mathf.Lerp(
                            _miniBossBar.MiniBossHitPointsImage.fillAmount,
                            (float)(targetHealth / Enemy.EnemyHealth),
                            delta);
                    }
                    else
                    {
                        _miniBossBar.MiniBossHitPointsImage.fillAmount += delta;
                    }
                    yield return EnemyTimeline.WaitForSeconds(EnemyTimeline.fixedDeltaTime);
                }
            }
        }

        /// <summary>
        /// IsDead is set first so that Move, TakeDamage and the bar coroutine stop reacting.
        /// Unfreezing starts the melt of any ice block, and the id leaves the spawned dictionary
        /// before the death animation plays.
        /// </summary>
        public virtual IEnumerator KillEnemyCoroutine(HitTypes hitType)
        {
            IsDead = true;

            UnFreeze();

            if (_gamePanelView.SpawnedEnemiesDict.ContainsKey(EnemyId))
            {
                _gamePanelView.SpawnedEnemiesDict.Remove(EnemyId);
            }

            if (_pouSmash.UserData.DoesUserHaveShield() && IsActuallyFriend)
            {
                _pouSmash.GamePanelView.ShieldView.EnableShield(false);
            }

            // Skill kills play the skill death state and every other kill plays the normal one;
            // the wait length comes from the animation data for that state.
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

            // Killing a civilian loses the run: story mode finishes the level as CivilianKilled
            // and endless mode ends the survival run. A hostile death instead increments the level
            // and wave counters and fires death-completed.
            if (IsActuallyFriend)
            {
                _pouSmash.GamePanelView.IsWin = false;
                _pouSmash.GamePanelView.IsCivilianClicked = true;

                if (GamePanelView.CurrentGameType == GameTypes.Story)
                {
                    _pouSmash.LevelController.FinishLevel(LevelResults.CivilianKilled);
                }
                else if(GamePanelView.CurrentGameType == GameTypes.Endless)
                {
                    _pouSmash.LevelController.FinishSurvival();
                }
            }
            else
            {
                _gamePanelView.TotalKilledEnemyCountInLevel++;
                _gamePanelView.TotalKilledEnemyCountInWave++;

                FireEnemyDeathCompleted();
            }
            // Recycling comes last, after the wait for the death animation; the handle is cleared
            // because the coroutine is ending.
            ObjectPoolManager.Recycle(gameObject);
            _killEnemyCoroutine = null;
        }
        public void SpawnLoot()
        {
            SpawnLoot(true);
        }

        /// <summary>
        /// Does nothing before tutorial step 2. A random drop picks a DroppableTypes name filtered
        /// by the rules below, while a non-random drop uses droppableType directly. Both spawn the
        /// misc prefab named after the type plus "Drop" in the enemy spawn container, at the
        /// enemy's position converted to that container's local space.
        /// </summary>
        public void SpawnLoot(bool randomGenerate, DroppableTypes droppableType = DroppableTypes.None)
        {
            if ((int)PouSmash.Instance.TutorialManager.CurrentTutorialStep < 2)
            {
                return;
            }

            if (randomGenerate)
            {
                var fakeEnumList = Enum.GetNames(typeof(DroppableTypes));
                var dropTypes = fakeEnumList.ToList();

                //Itemsiz drop türünü çıkarıyorum.
                if (dropTypes.Contains("None"))
                {
                    dropTypes.Remove("None");
                }

                //Base hasar almadıysa heal dropunu çıkarıyorum
                if (_pouSmash.CommonUiController.BaseHealthController.MaxBaseHealthAmount ==
                    (int)_pouSmash.CommonUiController.BaseHealthController.CurrentBaseHealth)
                {
                    dropTypes.Remove("Heal");
                }

                //Boomeranginin ilk aktif olduğu level 80. Büyüktür kontrolüyle direkt olarak çıkartmamalıyım.
                if ((_pouSmash.UserData.UserProgress.MaxAchievedLevelId < 80) && dropTypes.Contains("Boomerang") )
                {
                    dropTypes.Remove("Boomerang");
                }

                //IceFreezeın ilk aktif olduğu level 40. Büyüktür kontrolüyle direkt olarak çıkartmamalıyım.
                if ((_pouSmash.UserData.UserProgress.MaxAchievedLevelId < 40) && dropTypes.Contains("IceFreeze"))
                {
                    dropTypes.Remove("IceFreeze");
                }
                
                string prefabName;

                //Bilinçli ölen arkadaş yaratıkların tekrar geri dönmesinden dolayı eklendi
                if (dropTypes.Contains("IceFreeze"))
                {
                    dropTypes.Remove("IceFreeze");
                }

                // Survivalde dolma oranını arttırmak için
                if (GamePanelView.CurrentGameType == GameTypes.Endless)
                {
                    if (dropTypes.Contains("Chi"))
                    {
                        dropTypes.Remove("Chi"); 
                    }

                    prefabName = Random.Range(1, 5) < 4
                        ? "ChiDrop"
                        : dropTypes[UnityEngine.Random.Range(0, (int)dropTypes.Count)] + "Drop";
                    
                    ObjectPoolManager.Spawn(
                        PouSmash.Instance.AssetBundleController.AssetManager.GetMiscResource(prefabName),
                        PouSmash.Instance.GamePanelView.EnemySpawnContainer,
                        PouSmash.Instance.GamePanelView.EnemySpawnContainer.transform.
                            InverseTransformPoint(transform.position));
                }
                else
                {
                    // Other modes pick evenly from the filtered list; Random.Range(0, Count) never
                    // returns Count itself.
                    prefabName = dropTypes[UnityEngine.Random.Range(0, (int)dropTypes.Count)] + "Drop";
                    
                    ObjectPoolManager.Spawn(
                        PouSmash.Instance.AssetBundleController.AssetManager.GetMiscResource(prefabName),
                        PouSmash.Instance.GamePanelView.EnemySpawnContainer,
                        PouSmash.Instance.GamePanelView.EnemySpawnContainer.transform.
                            InverseTransformPoint(transform.position));
                }
                
                
            }
            else
            {
                ObjectPoolManager.Spawn(
                    PouSmash.Instance.AssetBundleController.AssetManager.GetMiscResource(droppableType.ToString() +
                                                                                 "Drop"),
                    PouSmash.Instance.GamePanelView.EnemySpawnContainer,
                    PouSmash.Instance.GamePanelView.EnemySpawnContainer.transform.InverseTransformPoint(transform.position));
            }
        }

        public void SetColliderStatus(bool Active)
        {
            // Does nothing when no collider is assigned.
            if (_collider != null)
            {
                _collider.enabled = Active;
            }
        }

        protected void AudioControllerOnEffectsVolumeAreChangedEvent(float effectsVolume)
        {
            // Applies the global effects volume to both smash sources; TakeDamage may later
            // overwrite the first source's volume.
            SmashAudioSource.volume = effectsVolume;
            SmashAudioSource2.volume = effectsVolume;
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Each Fire method checks the static event for subscribers before invoking it.
        /// </summary>
        public void FireEnemyDeathCompleted()
        {
            if (BaseEnemyBehaviour.EnemyDeathCompleted != null)
        {
                BaseEnemyBehaviour.EnemyDeathCompleted(this);
            }
        }

        public void FireEnemyDeathStarted()
        {
            if (BaseEnemyBehaviour.EnemyDeathStarted != null)
        {
                BaseEnemyBehaviour.EnemyDeathStarted(this);
            }
        }

        /// <summary>
        /// Raised from Move with no arguments, unlike the death events, which pass this enemy.
        /// </summary>
        public void FireEnemyPassedBorderEvent()
        {
            if (BaseEnemyBehaviour.EnemyPassedBorder != null)
        {
                BaseEnemyBehaviour.EnemyPassedBorder();
            }
        }

        #endregion

    }
}
