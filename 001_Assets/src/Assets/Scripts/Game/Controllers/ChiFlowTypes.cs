/*
 * Three byte-backed kinds of chi change: increase, decrease and spend.
 */
namespace Assets.Scripts.Game.Controllers
{
    public enum ChiFlowTypes : byte
    {
        Increase,
        Decrease,
        Spend
    }
}
