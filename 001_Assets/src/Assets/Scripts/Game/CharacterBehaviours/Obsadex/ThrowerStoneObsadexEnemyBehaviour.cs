using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.Obsadex
{
    public class ThrowerStoneObsadexEnemyBehaviour : StandardThrowerBehaviour
    {

        //-- UNITY EVENT FUNCTIONS --------------------------------------------------
        //---------------------------------------------------------------------------
        
        /// <summary>
        /// Start function called when when the script is enabled.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        ///Start function called when this object becomes alive.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// Update function called when every frame.
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        //-- CUSTOM FUNCTIONS -------------------------------------------------------
        //---------------------------------------------------------------------------

        //-- CALLBACK HANDLERS ------------------------------------------------------
        //---------------------------------------------------------------------------
    }
}
