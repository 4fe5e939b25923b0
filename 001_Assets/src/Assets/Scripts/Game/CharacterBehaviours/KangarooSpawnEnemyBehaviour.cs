namespace Assets.Scripts.Game.CharacterBehaviours
{
    // The joey that comes out of a Kangaroo; its body is its second child, where homing weapons aim.
    public class KangarooSpawnEnemyBehaviour : StandardEnemyBehaviour
    {
    }
}
