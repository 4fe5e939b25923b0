/*
 * Enums for sound settings and screens: on/off states for effects and music, the two kinds of
 * sound, the game's audio clips and the two main windows. EffectStatus and MusicStatus both give
 * Off the value 0 and On the value 1.
 */
namespace Assets.Scripts.Common
{
    public enum EffectStatus
    {
        Off,
        On
    }

    public enum MusicStatus
    {
        Off,
        On
    }

    public enum VoiceTypes : byte
    {
        Sound,
        Music
    }

    // Some members are looked up by name: VictoryScreenStar{1..3}, CountDown{0..2}
    public enum AudioClipTypes
    {
        ConfirmPopup,
        AchivementPopup,
        AchievementNotif,
        CloudEffectsOpen,
        Unlock,
        EnemyHitAura,
        BossShield2,
        BossShield3,
        WaveProgressSingle,
        WaveProgressFinish,
        VictoryScreen,
        VictoryScreenCount,
        VictoryScreenStar1,
        VictoryScreenStar2,
        VictoryScreenStar3,
        VictoryCloudOpen,
        VictoryCloudClose,
        DefeatScreen,
        DefeatCloudOpen,
        CountDown0,
        CountDown1,
        CountDown2
    }

    public enum MainWindows : byte
    {
        MainMenu,
        Game
    }
}
