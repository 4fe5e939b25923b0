/*
 * Two byte-backed lists of effect states, one for the Ani boss and one for the stone boss; members
 * take their values from 0 in order, so inserting or reordering them changes those values.
 */
namespace Assets.Scripts.Game.CharacterBehaviours.Bosses
{
    public enum AniEffectTypes : byte
    {
        Stand,
        Threat,
        BeforeAttack,
        BeforeAttack2,
        AfterAttack,
        AfterAttack2,
        Hit1,
        Victory,
        Victory2,
        Failed
    }

    public enum StoneBossEffectTypes : byte
    {
        Stand,
        Threat,
        BeforeAttack,
        Attack1,
        Attack2,
        AfterAttack,
        Hit1,
        Hit2,
        Victory,
        Failed
    }
}
