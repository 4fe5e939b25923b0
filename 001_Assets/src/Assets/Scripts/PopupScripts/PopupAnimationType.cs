/*
 * Popup animation kinds, a byte-backed enum numbered zero to four.
 */
namespace Assets.Scripts.PopupScripts
{
    public enum PopupAnimationType : byte
    {
        None,
        Scale,
        Color,
        Transition,
        Move
    }
}
