/*
 * Tutorial popup kinds, a byte-backed enum with None as zero.
 */
namespace Assets.Scripts.Tutorial
{
    public enum TutorialPopupTypes : byte
    {
        None,
        SmashEnemy,
        LearnSpellHeal,
        LearnSpellBomb,
        BewareTheHumans,
        UnlockSkill
    }
}
