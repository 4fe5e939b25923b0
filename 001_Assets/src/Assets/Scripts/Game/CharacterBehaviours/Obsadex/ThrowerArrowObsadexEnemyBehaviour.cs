using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.Obsadex
{
    /// <summary>
    /// This class handles the behaviours of the arrow thrower enemy.
    /// </summary>
    public class ThrowerArrowObsadexEnemyBehaviour : StandardThrowerBehaviour
    {
        
        //-- UNITY EVENT FUNCTIONS --------------------------------------------------
        //---------------------------------------------------------------------------
        
        
        //-- CUSTOM FUNCTIONS -------------------------------------------------------
        //---------------------------------------------------------------------------
        
        //-- CALLBACK HANDLERS ------------------------------------------------------
        //---------------------------------------------------------------------------
    }
}
