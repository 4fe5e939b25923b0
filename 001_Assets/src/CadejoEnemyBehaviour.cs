using Assets.Scripts;
using Assets.Scripts.Game.CharacterBehaviours;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections;
using UnityEngine;

public class CadejoEnemyBehaviour : StandardEnemyBehaviour
{
    public bool SpawnSmoke;
    public float SmokeStayTime;
    public int SmokeChance;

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

    /// <summary>
    /// Update function called when every frame.
    /// </summary>
    public override void Update()
    {
        base.Update();
    }

    public override IEnumerator KillEnemyCoroutine(HitTypes hitType)
    {
        //determine spawn chance
        int randomNum = UnityEngine.Random.Range(1, 101);
        if (hitType == HitTypes.Normal && SpawnSmoke && randomNum <= SmokeChance)
        {
            ObjectPoolManager.Spawn(PouSmash.Instance.AssetBundleController.AssetManager.GetMiscResource("CadejoSmoke"), PouSmash.Instance.GamePanelView.EnemySpawnContainer, PouSmash.Instance.GamePanelView.EnemySpawnContainer.transform.InverseTransformPoint(transform.position));
        }

        return base.KillEnemyCoroutine(hitType);
    }
}
