namespace Assets.Scripts.Game.CharacterBehaviours
{
    // The enemy that comes out of a Mapinguari; its body is its second child, where homing weapons aim.
    public class MapinguariSpawnEnemyBehaviour : StandardEnemyBehaviour
    {
    }
}
