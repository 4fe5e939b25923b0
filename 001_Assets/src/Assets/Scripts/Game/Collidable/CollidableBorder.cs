/*
 * Marks a border laid out as UI as a Border collidable and keeps its BoxCollider2D matched to the
 * RectTransform. Its collision and raycast hooks are empty, so the box serves only as something
 * that other objects hit or detect.
 */
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Plugins.Raldadex;
using UnityEngine;

namespace Assets.Scripts.Game.Collidable
{
    public class CollidableBorder : CollidableObject
    {
        #region DECLERATION

        public BorderTypes BorderTypes;
        private BoxCollider2D _collider;
        private RectTransform _rectTransform;

        #endregion

        #region UNITY SPECIFIC FUNCTIONS

        public override CollidableObjectTypes CollidableObjectType
        {
            get { return CollidableObjectTypes.Border; }
        }

        private void Awake()
        {
            _collider = GetComponent<BoxCollider2D>();
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            // The size copy is delayed until after a fixed update, so the box takes the rect size
            // from that point rather than from the moment Start runs.
            MELRETRACoroutineController.DoAfterFixedUpdate(() => {
                _collider.size = _rectTransform.rect.size;
            });
            
        }

        public override void OnCollisionEnter2D(Collision2D collision2D)
        {
        }


        public override void OnTriggerEnter2D(Collider2D otherCollider2D)
        {
        }

        public override void RaycastOperations()
        {
        }

        #endregion
    }

}
