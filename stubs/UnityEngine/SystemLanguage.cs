// Stand-in for Unity's engine (UnityEngine): SystemLanguage, the languages the game's subtitles name.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Arabic,
        English,
        French,
        German,
        Portuguese,
        Russian,
        Spanish,
        Turkish
    }
}
