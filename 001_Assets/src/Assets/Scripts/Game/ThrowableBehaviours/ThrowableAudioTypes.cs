/*
 * Audio cases of a throwable, stored in one byte.
 */
namespace Assets.Scripts.Game.ThrowableBehaviours
{
    public enum ThrowableAudioTypes : byte
    {
        Spawned,
        SpawnedCouatlMiniboss,
        BeforeThrow,
        Throw,
        AfterThrow,
        ThrowableSmash
    }
}
