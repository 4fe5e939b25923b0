/// <summary>
/// The three game phases, before, during and after play, byte-backed.
/// </summary>
public enum GameStates : byte
{
    BeforeGame,
    InGame,
    AfterGame
}
