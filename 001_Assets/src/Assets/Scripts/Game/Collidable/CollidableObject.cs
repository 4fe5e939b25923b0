/*
 * Abstract base for collidable components: each subclass states its collidable type and implements
 * Unity's 2D collision and trigger callbacks plus a raycast hook.
 */
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Collidable
{
    public abstract class CollidableObject : MonoBehaviour, ICollidable
    {
        public abstract CollidableObjectTypes CollidableObjectType { get; }

        public abstract void OnCollisionEnter2D(Collision2D collision2D);

        public abstract void OnTriggerEnter2D(Collider2D otherCollider2D);

        public abstract void RaycastOperations();
    }
}
