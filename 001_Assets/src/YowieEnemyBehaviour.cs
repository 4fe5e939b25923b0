/*
 * Enemy with no behaviour of its own: each lifecycle override only calls StandardEnemyBehaviour's
 * version.
 */
using Assets.Scripts.Game.CharacterBehaviours;
using UnityEngine;

public class YowieEnemyBehaviour : StandardEnemyBehaviour
{
    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        base.Update();
    }
}
