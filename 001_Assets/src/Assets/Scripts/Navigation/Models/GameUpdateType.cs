/*
 * The two kinds of game update, stored as a byte.
 */
namespace Assets.Scripts.Navigation.Models
{
    public enum GameUpdateType : byte
    {
        Optional,
        Required
    }
}
