/*
 * Collision rules for the terra strike's trigger, which sits on a child of the spawned effect
 * object. While the game state is InGame, entering an enemy lands a critical hit unless it is a
 * friend and AffectsCivilians is off. Entering another throwable destroys it as critical. Borders
 * and trigger exits have no effect, so within this class the effect is removed by
 * WaitThenDestroyWeapon.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Collidable;
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers.Enums;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerraStrikeWeapon : CollidablePlayerWeapon
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnEnable()
    {
    }

    public override void OnTriggerEnter2D(Collider2D otherCollider2D)
    {
        if (Assets.Scripts.Game.GamePanelView.CurrentGameState != GameStates.InGame)
            return;

        ICollidable iCollidable = otherCollider2D.transform.GetComponent<ICollidable>();
        if (iCollidable == null)
            return;

        switch (iCollidable.CollidableObjectType)
        {
            case CollidableObjectTypes.Enemy:
                var enemyBehaviour = otherCollider2D.transform.GetComponent<StandardEnemyBehaviour>();
                // Same friend rule as StampedeWeapon: a friendly enemy is skipped only when
                // AffectsCivilians is false.
                if (!AffectsCivilians && enemyBehaviour.IsActuallyFriend)
                    break;
                Assets.Scripts.PouSmash.Instance.GamePanelView.HitToEnemy((StandardEnemyBehaviour)enemyBehaviour, HitTypes.Critical);
                break;
            case CollidableObjectTypes.Border:
                CollidableBorder border = otherCollider2D.transform.GetComponent<CollidableBorder>();

                // Every border type breaks without action, so the strike is never removed by
                // touching a border.
                switch (border.BorderTypes)
                {
                    case BorderTypes.TopLeft:
                    case BorderTypes.TopRight:
                    case BorderTypes.BottomLeft:
                        break;
                    case BorderTypes.Middle:
                        break;
                    case BorderTypes.Bottom:
                        break;
                    default:
                        break;
                }

                break;
            case CollidableObjectTypes.Throwable:
                var throwableBehaviour = otherCollider2D.transform.GetComponent<BaseThrowableBehaviour>();
                throwableBehaviour.DestroyWeapon(HitTypes.Critical);
                break;
        }
    }

    public void OnTriggerExit2D(Collider2D otherCollider2D)
    {
        if (Assets.Scripts.Game.GamePanelView.CurrentGameState != GameStates.InGame)
            return;

        // Exit handling looks up the collidable but takes no action for any type.
        ICollidable iCollidable = otherCollider2D.transform.GetComponent<ICollidable>();
        if (iCollidable == null)
            return;

        switch (iCollidable.CollidableObjectType)
        {
            case CollidableObjectTypes.Enemy:
                break;
            case CollidableObjectTypes.Border:
                CollidableBorder topBorder = otherCollider2D.transform.GetComponent<CollidableBorder>();

                switch (topBorder.BorderTypes)
                {
                    case BorderTypes.TopLeft:
                    case BorderTypes.TopRight:
                    case BorderTypes.Middle:
                    case BorderTypes.Bottom:
                        break;
                    case BorderTypes.BottomLeft:
                        break;
                    default:
                        break;
                }

                break;
            case CollidableObjectTypes.Throwable:
                break;

        }
    }

    /// <summary>
    /// A coroutine, so it runs only when started with StartCoroutine. It resets the parent's
    /// SkillEffectBehaviour animator at once, waits time seconds, then returns the parent, not just
    /// this child, to the pool, so the whole effect disappears together.
    /// </summary>
    public IEnumerator WaitThenDestroyWeapon(float time)
    {
        // Requires a parent that carries SkillEffectBehaviour.
        transform.parent.GetComponent<SkillEffectBehaviour>().ResetAnimator();
        yield return new WaitForSeconds(time);

        ObjectPoolManager.Recycle(transform.parent.gameObject);
    }
}
