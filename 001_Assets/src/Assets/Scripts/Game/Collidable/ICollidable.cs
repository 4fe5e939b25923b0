using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Game.Collidable
{
    // What a collider belongs to, for the other side of a collision
    public interface ICollidable
    {
        CollidableObjectTypes CollidableObjectType { get; }
    }
}
