/*
 * Drives one pooled projectile. FixedUpdate moves it down, up or toward a random arrow target, but
 * only while it is moving, not stopped, not destroyed and the game is not paused.
 * SetWeaponFeatures resets the state of each throw so a recycled object starts clean.
 * DestroyWeapon ends a throw: it plays the smash sound, drops the projectile from
 * GamePanelView.SpawnedThrowables, raises ProjectileDestroyed and returns it to ObjectPoolManager,
 * either at once or two seconds after a closing animation. Other code, such as the whirlwind
 * spell, sets IsStop to hold a projectile in place.
 */
using System;
using System.Collections;
using Assets.Scripts.Achievements;
using Assets.Scripts.Game.CharacterBehaviours.Obsadex;

using Assets.Scripts.Game.Spells;
using Assets.Scripts.Game.ThrowableBehaviours;
using Assets.Scripts.Helpers;
using PouSmashLibrary;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Views
{
    public class BaseThrowableBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Raised from DestroyWeapon with the projectile being destroyed.
        /// </summary>
        public static event Action<BaseThrowableBehaviour> ProjectileDestroyed;

        public Animator WeaponMoveAnimator;
        public RuntimeAnimatorController RuntimeAnimatorController;
        public SpriteRenderer WeaponSpriteRenderer;
        public float WeaponSpeed;
        public bool IsMoving;
        public DirectionTypes DirectionType;
        public StandardThrowerBehaviour StandardThrowerBehaviour;

        private float currentWeaponSpeed;
        private PouSmash _pouSmash;
        private Vector3 _arrowTarget;
        public int WeaponDamage { get; set; }
        public bool IsStop { get; set; }
        public bool IsDestroyed { get; set; }
        public HitTypes DestroyedHitType { get; set; }
        public bool IsTargetedRandomly { get; set; }
        public bool HasClosingAnimation;


        public virtual void Awake()
        {


            _pouSmash = PouSmash.Instance;
            

        }

        public virtual void OnEnable() { }
        public virtual void OnDisable() { }


        public virtual void FixedUpdate()
        {
                if (IsMoving && !IsStop && !IsDestroyed && !_pouSmash.GamePanelView.IsGamePaused) 
                {
                    Move();
                }
                else if (IsStop && !IsDestroyed) 
                {
                }
            
        }

        /// <summary>
        /// Called for each reuse from the pool. It clears the rotation, the destroyed, stopped and
        /// random-target flags, and both destroy triggers left by the previous throw, then stores
        /// the new speed and damage.
        /// </summary>
        public virtual void SetWeaponFeatures(int weaponHitPoint, float weaponSpeed = 3f)
        {
            transform.rotation = Quaternion.identity;
            IsDestroyed = false;

            IsStop = false;

            IsTargetedRandomly = false;
            WeaponMoveAnimator.ResetTrigger("IsDestroyed");
            WeaponMoveAnimator.ResetTrigger("IsSkillDestroyed");

            WeaponSpeed = weaponSpeed;
            WeaponDamage = weaponHitPoint;

            RuntimeAnimatorController = WeaponMoveAnimator.runtimeAnimatorController;
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so the index is 0 to 3 and
        /// ArrowTargets needs at least four entries. The object is turned by the angle of its
        /// offset from the chosen target. IsTargetedRandomly is not set here.
        /// </summary>
        public void SetArrowTargetAndRotation()
        {
            var _randomTargetPosition = UnityEngine.Random.Range(0, 4);


            _arrowTarget = PouSmash.Instance.GamePanelView.ArrowTargets[_randomTargetPosition].position;

            var dir = transform.position - PouSmash.Instance.GamePanelView.ArrowTargets[_randomTargetPosition].position;
                var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90.0f; // Sprite'in(o anki objenin) forward'ı up olduğu için 90 çıkardık.

                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
        /// <summary>
        /// Random targeting takes precedence over direction: the projectile moves straight toward
        /// the stored target at 3 units per fixed-time second, ignoring WeaponSpeed. Otherwise Down
        /// moves by −WeaponSpeed and Up by +WeaponSpeed along local y. Inside FixedUpdate,
        /// Time.deltaTime returns the fixed step.
        /// </summary>
        public virtual void Move()
        {
            if (DirectionType == DirectionTypes.Down && !IsTargetedRandomly)
            {
                transform.Translate(0, WeaponSpeed * Time.deltaTime * -1, 0);
            }
            else if (IsTargetedRandomly)
            {
                transform.position = Vector3.MoveTowards(transform.position,_arrowTarget, Time.fixedDeltaTime * 3);
            }
            else if (DirectionType == DirectionTypes.Up)
            {
                transform.Translate(0, WeaponSpeed * Time.deltaTime, 0);
            }
        }

        /// <summary>
        /// Draws a green half-unit cube at the arrow target while the object is selected in the
        /// editor.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0f, .5f, 0f);
            Gizmos.DrawCube(_arrowTarget, Vector3.one * .5f );
        }

        /// <summary>
        /// When a thrower with audio is set, the after-throw sound is stopped and the smash sound
        /// plays with no delay.
        /// </summary>
        public virtual void DestroyWeapon(HitTypes hitType)
            {
                if (StandardThrowerBehaviour != null)
                {
                    if (StandardThrowerBehaviour.ThrowableAudio != null)
                    {
                        StandardThrowerBehaviour.ThrowableAudio.StopThrowableEffect(
                            ThrowableAudioTypes.AfterThrow,
                            StandardThrowerBehaviour.AfterThrowAudioSource);

                        StandardThrowerBehaviour.ThrowableAudio.PlayThrowableEffect(
                            ThrowableAudioTypes.ThrowableSmash,
                            StandardThrowerBehaviour.ThrowableSmashAudioSource, (ulong)0);
                    }
                }

            IsDestroyed = true;
            DestroyedHitType = hitType;

            // Turns the Animator back on so a frozen projectile can still play its destroy
            // trigger; IsDestroyed keeps FixedUpdate from moving it.
            UnFreezeWeapon();

            WeaponSpeed = 0;

            IsStop = true;

            // Removing it here keeps later spell passes over SpawnedThrowables from touching it.
            PouSmash.Instance.GamePanelView.SpawnedThrowables.Remove(this);


            FireProjectileDestroyed();

            // SkillOrSuperPowerHit picks the IsSkillDestroyed trigger and any other hit picks
            // IsDestroyed; the object returns to the pool two seconds later.
            if (HasClosingAnimation)
            {
                if (hitType == HitTypes.SkillOrSuperPowerHit)
                {
                    WeaponMoveAnimator.SetTrigger("IsSkillDestroyed");
                }
                else
                {
                    WeaponMoveAnimator.SetTrigger("IsDestroyed");
                }
                StartCoroutine(DestroyWeaponCoroutine());
            }
            else
            {
                ObjectPoolManager.Recycle(gameObject);
                
            }
        }

        /// <summary>
        /// Halts movement and animation for time seconds of scaled game time, after which
        /// UnFreezeWeapon resumes both.
        /// </summary>
        public void FreezeWeapon(float time)
        {
            IsMoving = false;
            WeaponMoveAnimator.enabled = false;
            StartCoroutine(FreezeWeaponCoroutine(time));
        }

        public void UnFreezeWeapon()
        {
            if (WeaponMoveAnimator != null)
            {
                IsMoving = true;
                WeaponMoveAnimator.enabled = true;
            }
        }

        public IEnumerator FreezeWeaponCoroutine(float time)
        {
            yield return new WaitForSeconds(time);
            UnFreezeWeapon();
        }




        public virtual IEnumerator DestroyWeaponCoroutine()
        {
            yield return new WaitForSeconds(2);
            ObjectPoolManager.Recycle(this.gameObject);
        }

        /// <summary>
        /// IsStop is set to the inverse of the argument.
        /// </summary>
        public virtual void SetProjectileMotion(bool isMoving)
        {
            IsStop = !isMoving;
        }

        /// <summary>
        /// Deals WeaponDamage to the shield, then destroys the projectile as a normal hit.
        /// </summary>
        public virtual void HitToShield()
        {
            PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(WeaponDamage);
            DestroyWeapon(HitTypes.NormalHit);
        }


        public void FireProjectileDestroyed()
        {
            if (ProjectileDestroyed != null) { ProjectileDestroyed(this); }
        }

    

    }
}
