/*
 * The two states of the no-internet popup: checking, or offering a retry.
 */
namespace Assets.Scripts.Constants
{
    public enum NoInternetState : byte
    {
        Check,
        TryAgain
    }
}
