/*
 * Lets the player smash a boss by tapping it. Each frame, RaycastOperations reads the first touch,
 * and on a new tap it raycasts from that touch's world point. When the ray hits this boss's
 * transform while the game is not paused, it interrupts the boss, plays a hit sound and flashes
 * the shield visual. OnSmash latches on the tap and clears only when a touch ends, so holding a
 * finger down gives a single hit.
 */
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game.Collidable;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.EventSystems;

public class CollidableBoss : CollidableObject
{
    #region DECLERATION
    
    public bool OnSmash;
    /// <summary>
    /// Taken from the same GameObject in Awake; a tap counts only when the raycast hits this
    /// transform.
    /// </summary>
    private StandardBossBehaviour _myStandardBossBehaviour;

    #endregion


    #region UNITY SPECIFIC FUNCTIONS

    private void Awake()
    {
        _myStandardBossBehaviour = GetComponent<StandardBossBehaviour>();
    }

    private void Update()
    {
        RaycastOperations();
    }

    public override CollidableObjectTypes CollidableObjectType
    {
        get { return CollidableObjectTypes.Boss; }
    }

    public override void OnCollisionEnter2D(Collision2D collision2D)
    {
    }

    public override void OnTriggerEnter2D(Collider2D otherCollider2D)
    {
    }

    public override void RaycastOperations()
    {
        if (Input.touches.Length > 0)
        {
            Touch currentTouch = Input.GetTouch(0);

            // Only the Began phase of touch 0 can start a hit, and only when no earlier tap is
            // still latched.
            if (currentTouch.phase == TouchPhase.Began && OnSmash == false)
            {
                Vector2 tapPosition = (Vector2) Camera.main.ScreenToWorldPoint(currentTouch.position);

                RaycastHit2D hitInfo = Physics2D.Raycast(tapPosition, Vector3.forward, 2048f);


                if (hitInfo)
                {
                    if (hitInfo.transform == _myStandardBossBehaviour.transform &&
                        Assets.Scripts.PouSmash.Instance.GamePanelView.IsGamePaused == false)
                    {
                        OnSmash = true;
                        _myStandardBossBehaviour.InterruptBoss();
                        _myStandardBossBehaviour.PlayRandomBossHitAudio();
                        _myStandardBossBehaviour.ManageBossShieldVisual(StandardBossBehaviour.BossShieldStatus.NoHit);
                        
                        // The shield visual goes to NoHit at once, to Hit after the next fixed
                        // update, then back to NoHit 0.291 seconds later, which gives a short
                        // flash.
                        MELRETRACoroutineController.DoAfterFixedUpdate(() =>
                        {
                            _myStandardBossBehaviour.ManageBossShieldVisual
                                (StandardBossBehaviour.BossShieldStatus.Hit);
                        });
                        
                        MELRETRACoroutineController.DoAfterGivenTime(0.291f,()=>
                        
                        {
                            _myStandardBossBehaviour.ManageBossShieldVisual
                                (StandardBossBehaviour.BossShieldStatus.NoHit);
                        });
                        
                    }
                }
            }

            // Clearing the latch on Ended is what lets the next tap hit again.
            if (currentTouch.phase == TouchPhase.Ended && OnSmash)
            {
                OnSmash = false;
            }
        }
    }
    #endregion
}
