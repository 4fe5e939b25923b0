using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.Obsadex
{
    public class ObsadexEnemyBehaviour : StandardEnemyBehaviour
    {

        //-- UNITY EVENT FUNCTIONS --------------------------------------------------
        //---------------------------------------------------------------------------

        /// <summary>
        /// Awake function called when this object becomes alive
        /// </summary>
        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Start function called when when the script is enabled.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        ///Update function called when every frame.
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        //-- CUSTOM FUNCTIONS -------------------------------------------------------
        //---------------------------------------------------------------------------

        //-- CALLBACK HANDLERS --------------------------------------------------
        //-----------------------------------------------------------------------
    }
}
