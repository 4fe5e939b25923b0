/*
 * Moves a stone boss's fist down the screen toward the hero, damages the hero or shield on trigger
 * contact, then sends it back up until it touches the boss. _directionType is the state: OnEnable
 * sets Forward, Move translates along local y at 3 units per second in the matching direction, and
 * the first hero or shield contact switches it to Backward. On return, a single or left fist
 * notifies the boss before deactivating; the right fist only deactivates. While enabled it listens
 * for pause events to freeze the fist's animator.
 */
using Assets.Scripts;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class StoneBossFist : MonoBehaviour
{
    //-- FIELDS -----------------------------------------------------------------
    //---------------------------------------------------------------------------
    private DirectionTypes _directionType;
    /// <summary>
    /// Role of this fist: paired fists deal half damage, and only the single and left fists report
    /// their return.
    /// </summary>
    public FistType Fist;

    public GameObject MoveForwardEffectObject;
    public GameObject MoveBackEffectObject;

    public Chronos.Timeline EnemyTimeline;
    private StoneBossBossBehaviour _stoneBossBehaviour;

    private Animator _fistAnimator;
    /// <summary>
    /// Animator speed saved on pause and restored on resume.
    /// </summary>
    private float _lastSpeed;


    /// <summary>
    /// Hold the type of the fist.
    /// </summary>
    public enum FistType
    {
        SingleFist,
        LeftFist,
        RightFist,
    }

    //-- ON EVENT FUNCTIONS -----------------------------------------------------
    //---------------------------------------------------------------------------
    private void Update()
    {
        Move();
    }

    //-- UNITY EVENT FUNCTIONS --------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Awake function called when this object becomes alive
    /// </summary>
	private void Awake()
    {
        // Added in code and bound to the global clock keyed "Enemy", without rewind.
        EnemyTimeline = gameObject.AddComponent<Chronos.Timeline>();
        EnemyTimeline.mode = Chronos.TimelineMode.Global;
        EnemyTimeline.globalClockKey = "Enemy";
        EnemyTimeline.rewindable = false;
        // First Animator found on this object or its children.
        _fistAnimator = transform.GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Start function called when when the script is enabled.
    /// </summary>
    private void OnEnable()
    {
        MoveForwardEffectObject.SetActive(true);
        MoveBackEffectObject.SetActive(false);

        // Paired with the unsubscribe in OnDisable so a hidden fist ignores pause events.
        GamePanelView.GamePausedEvent += GamePanelViewOnGamePausedEvent;

        _fistAnimator.SetBool("IsAttacking", true);
        _directionType = DirectionTypes.Forward;

        // The boss is looked up once and cached across enables.
        if (_stoneBossBehaviour == null)
        {
            _stoneBossBehaviour = GetComponentInParent<StoneBossBossBehaviour>();
        }
    }

    //-- EVENT HANDLER
    //---------------------------------------------------------------------------
    protected void GamePanelViewOnGamePausedEvent(bool isGamePaused)
    {
        if (isGamePaused)
        {

            // Saves the current speed before zeroing so resume restores the same value.
            _lastSpeed = _fistAnimator.speed;
            _fistAnimator.speed = 0;
        }
        else
        {
            _fistAnimator.speed = _lastSpeed;
        }
    }

    /// <summary>
    /// OnDisable function called when this object becomes hide.
    /// </summary>
    private void OnDisable()
    {
        GamePanelView.GamePausedEvent -= GamePanelViewOnGamePausedEvent;
    }

    /// <summary>
    /// Move the enemy.
    /// </summary>
    public virtual void Move()
    {
        // Does not move while paused; the speed is scaled by Time.deltaTime, and Translate moves
        // along the fist's local axes.
        if (_directionType == DirectionTypes.Forward && !PouSmash.Instance.GamePanelView.IsGamePaused)
        {
            transform.Translate(0, 3 * Time.deltaTime * -1, 0);
        }

        else if (_directionType == DirectionTypes.Backward && !PouSmash.Instance.GamePanelView.IsGamePaused)
        {
            transform.Translate(0, 3 * Time.deltaTime, 0);
        }
    }

    /// <summary>
    /// Callback for physics engine that tells about collision against another this trigger collider 2d object.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D otherCollider2D)
    {
        // Contacts are ignored outside the in-game state.
        if (GamePanelView.CurrentGameState != GameStates.InGame)
            return;


        ICollidable collidableIObject = otherCollider2D.transform.GetComponent<ICollidable>();
        CollidableBorder collidableBorder = otherCollider2D.transform.GetComponent<CollidableBorder>();
        CollidableBoss collidableBoss = otherCollider2D.transform.GetComponent<CollidableBoss>();
        // Only objects carrying an ICollidable count, even when they also have a border or boss
        // component.
        if (collidableIObject == null)
            return;

        // Boss contact counts only on the way back, so the boss never catches the outgoing fist.
        if (collidableBoss != null && _directionType == DirectionTypes.Backward)
        {
            if (Fist == FistType.SingleFist)
            {
                _stoneBossBehaviour.FireSingleFistReturned();
                this.gameObject.SetActive(false);
            }
            if (Fist == FistType.LeftFist)
            {
                _stoneBossBehaviour.FireBothFistsReturned();
                this.gameObject.SetActive(false);
            }
            // The right fist deactivates silently; the boss hears of both fists from the left one
            // only.
            if(Fist == FistType.RightFist)
            {
                this.gameObject.SetActive(false);
            }
        }

        // Damage applies on every hero-border contact; only the switch to Backward depends on the
        // current direction.
        if (collidableBorder != null  && collidableBorder.BorderTypes == BorderTypes.Hero)
        {
            if (Fist == FistType.SingleFist)
            {
                PouSmash.Instance.GamePanelView.BaseHeroBehaviour.Hit(_stoneBossBehaviour.ModifiedDamage);
                if (_directionType == DirectionTypes.Forward)
                {
                    MoveForwardEffectObject.SetActive(false);
                    MoveBackEffectObject.SetActive(true);
                    _directionType = DirectionTypes.Backward;
                    _fistAnimator.SetBool("IsAttacking", false);
                }
            }
            else
            {
                // Each paired fist deals half, so with ModifiedDamage 40 each deals 20 and both
                // together deal 40.
                PouSmash.Instance.GamePanelView.BaseHeroBehaviour.Hit(_stoneBossBehaviour.ModifiedDamage / 2f);
                if (_directionType == DirectionTypes.Forward)
                {
                    MoveForwardEffectObject.SetActive(false);
                    MoveBackEffectObject.SetActive(true);
                    _directionType = DirectionTypes.Backward;
                    _fistAnimator.SetBool("IsAttacking", false);
                }
                
            }
        }
        else if (collidableBorder != null && collidableBorder.BorderTypes == BorderTypes.Shield)
        {
            if (Fist == FistType.SingleFist)
            {
                PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(_stoneBossBehaviour.ModifiedDamage);
                if (_directionType == DirectionTypes.Forward)
                {
                    MoveForwardEffectObject.SetActive(false);
                    MoveBackEffectObject.SetActive(true);
                    _directionType = DirectionTypes.Backward;
                    _fistAnimator.SetBool("IsAttacking", false);
                }
            }
            else
            {
                PouSmash.Instance.GamePanelView.ShieldView.DecreaseShieldHealth(_stoneBossBehaviour.ModifiedDamage / 2f);
                if (_directionType == DirectionTypes.Forward)
                {
                    MoveForwardEffectObject.SetActive(false);
                    MoveBackEffectObject.SetActive(true);
                    _directionType = DirectionTypes.Backward;
                    _fistAnimator.SetBool("IsAttacking", false);
                }     
            }
        }
    }
}
