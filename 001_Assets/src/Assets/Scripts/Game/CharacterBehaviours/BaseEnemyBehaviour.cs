/*
 * Abstract base for enemy components, holding inspector-set stats, static callbacks shared by
 * every enemy, and helpers that subclasses call. Subclasses must implement the Unity lifecycle
 * methods and Move, since they are abstract here. SetAnimationParameters writes values into the
 * Animator as strings paired with a Type selector. The list overload handles bool, float and int
 * itself and routes any other type through the single-parameter overload. SelectColliderType
 * decides which 2D collider stays enabled and stores it in _collider, which GetColliderType
 * returns.
 */
using System;
using Assets.Scripts.Game.Behaviours;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours
{
    public abstract class BaseEnemyBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Bundles one animator parameter with a Type that picks the Animator setter and the value
        /// as text, for example (IsAttacking, typeof(bool), "True").
        /// </summary>
        public class AnimParam
        {
            public AnimationParameters bossParam;
            public Type type;
            public string value;

            public AnimParam(AnimationParameters bp, Type t, string v)
            {
                type = t;
                value = v;
                bossParam = bp;
            }

            /// <summary>
            /// Used only as a type marker: a value of "True" sets the trigger and "False" resets
            /// it.
            /// </summary>
            public class Trigger
            {
                public bool Active;
            }
        }

        protected PouSmash _pouSmash => PouSmash.Instance;

        protected GamePanelView _gamePanelView => GamePanelView.Instance;

        public PouSmashLibrary.Data.Helpers.Enums.EnemyType EnemyType;

        public PouSmashLibrary.Data.Helpers.Enums.DirectionTypes EnemyDirection;

        public Animator EnemyMoveAnimator;

        public SpriteRenderer EnemySpriteRenderer;

        /// <summary>
        /// These callbacks are static, so one assignment is shared by every enemy instance rather
        /// than set per object.
        /// </summary>
        public static Action<StandardEnemyBehaviour> EnemyDeathCompleted = null;

        public static Action<StandardEnemyBehaviour> EnemyDeathStarted = null;

        public AnimatorOverrideController OverrideController;

        public bool IsActuallyFriend = false;

        public float AttackPower = 0;

		public static Action EnemyPassedBorder = null;

        public ColliderTypes ColliderType = ColliderTypes.Circle;

        public double WalkSpeedX;

        public double WalkSpeedY;

        protected bool _isSmashed = false;

        public bool IsStop { get; set; }

        public Assets.Scripts.DTOs.Enemy.Enemy Enemy { get; set; }

		public int EnemyId { get; set; }

		public bool IsDead { get; set; }

		public bool IsThrower { get; set; }

        public RuntimeAnimatorController RuntimeAnimatorController { get; set; }

        protected Collider2D _collider;

        public abstract void Awake();
        public abstract void Start();
        public abstract void OnEnable();
        public abstract void OnDisable();
        public abstract void Update();
        public abstract void Move();

        /// <summary>
        /// Looks the Animator up among the children when the field is empty. It then parses value
        /// with the Parse method of the chosen type, so the text must match that type, as
        /// true.ToString() gives "True" for bool. Any type other than bool, float, int or Trigger
        /// only logs an error and changes nothing.
        /// </summary>
        protected void SetAnimationParameters(AnimationParameters animationParameters, Type type, string value)
        {
            if (EnemyMoveAnimator == null)
            {
                EnemyMoveAnimator = GetComponentInChildren<Animator>();
            }

            if (type == typeof(bool))
            {
                EnemyMoveAnimator.SetBool(animationParameters.ToString(), bool.Parse(value));
            }
            else if (type == typeof(float))
            {
                EnemyMoveAnimator.SetFloat(animationParameters.ToString(), float.Parse(value));
            }
            else if (type == typeof(int))
            {
                EnemyMoveAnimator.SetInteger(animationParameters.ToString(), int.Parse(value));
            }
            else if (type == typeof(AnimParam.Trigger))
            {
                if (bool.Parse(value))
                {
                    EnemyMoveAnimator.SetTrigger(animationParameters.ToString());
                }
                else
                {
                    EnemyMoveAnimator.ResetTrigger(animationParameters.ToString());
                }
            }
            else
            {
                Debug.LogError("Unsupported Parameter for Animation!!");
            }
        }

        /// <summary>
        /// Sets each parameter in order, so a later entry for the same parameter overwrites an
        /// earlier one. Trigger and unknown types fall through to the single-parameter overload,
        /// which handles them or logs the error.
        /// </summary>
        protected void SetAnimationParameters(params AnimParam[] animParamList)
        {
            foreach (var param in animParamList)
            {
                if (param.type == typeof(bool))
                {
                    EnemyMoveAnimator.SetBool(param.bossParam.ToString(), bool.Parse(param.value));
                }
                else if (param.type == typeof(float))
                {
                    EnemyMoveAnimator.SetFloat(param.bossParam.ToString(), float.Parse(param.value));
                }
                else if (param.type == typeof(int))
                {
                    EnemyMoveAnimator.SetInteger(param.bossParam.ToString(), int.Parse(param.value));
                }
                else
                {
                    SetAnimationParameters(param.bossParam, param.type, param.value);
                }
            }
        }

        /// <summary>
        /// Takes the field by ref so it can stop the coroutine through MELRETRACoroutineController
        /// and clear the caller's variable in the same step. A later null check on that variable
        /// then sees it as stopped. A null input does nothing.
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
        /// Square uses the BoxCollider2D and disables any CircleCollider2D, and Circle does the
        /// reverse. The chosen collider is stored but not switched on here. Any other enum value
        /// leaves _collider as it was, and a missing component leaves it null.
        /// </summary>
        protected virtual void SelectColliderType(PouSmashLibrary.Data.Helpers.Enums.ColliderTypes colliderType)
        {
            switch (colliderType)
            {
                case ColliderTypes.Square:
                    {
                        _collider = GetComponent<BoxCollider2D>();

                        if (GetComponent<CircleCollider2D>() != null)
                        {
                            GetComponent<CircleCollider2D>().enabled = false;
                        }
                        
                        break;
                    }

                case ColliderTypes.Circle:
                    {
                        _collider = GetComponent<CircleCollider2D>();

                        if (GetComponent<BoxCollider2D>() != null)
                        {
                            GetComponent<BoxCollider2D>().enabled = false;
                        }

                        break;
                    }
            }
        }

        public virtual Collider2D GetColliderType()
        {
            return _collider;
        }
    }
}
