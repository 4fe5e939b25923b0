using System.Collections;
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class Civilian1Behaviour : StandardEnemyBehaviour
{
    public float randomLookBackInterval;
 
    /// <summary>
    /// Awake function called when this object becomes alive
    /// </summary>
    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Start function called when when the script is enabled.
    /// </summary>
    public override void Start()
    {
        base.Start();
    }

    public override void OnEnable()
    {
        EnemyMoveAnimator.ResetTrigger("IsLookingBack");
        base.OnEnable();

        if(EnemyDirection == DirectionTypes.Forward)
        {
            float randomTime = Random.Range(0f, randomLookBackInterval);
            StartCoroutine(LookBackWaitCoroutine(randomTime));
        }

    }

    /// <summary>
    /// Update function called when every frame.
    /// </summary>
    public override void Update()
    {
        base.Update();
    }

    public void LookBack()
    {
        EnemyMoveAnimator.SetTrigger("IsLookingBack");
    }

    public IEnumerator LookBackWaitCoroutine(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        LookBack();
    }

}
