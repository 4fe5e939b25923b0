using Assets.Scripts.Game.CharacterBehaviours.Obsadex;
using UnityEngine;

namespace Assets.Scripts.Game.CharacterBehaviours.FirstChakra.WendigoThrower
{
    public class WendigoThrowerEnemyBehaviour : StandardThrowerBehaviour
    {

        //-- UNITY EVENT FUNCTIONS --------------------------------------------------
        //---------------------------------------------------------------------------

        //-- CUSTOM FUNCTIONS -------------------------------------------------------
        //---------------------------------------------------------------------------

        public override void Awake()
        {
            base.Awake();
            
            //override base awake sounds settings
            if (BeforeThrowAudioSource != null)
            {
                BeforeThrowAudioSource.volume = 0.6f;
                BeforeThrowAudioSource.loop = true;
            }
            if (AfterThrowAudioSource != null)
            {
                AfterThrowAudioSource.loop = true;
            }
        }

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
        
        public override void OnDisable()
        {
            base.OnDisable();
            if (BeforeThrowAudioSource != null)
            {
                BeforeThrowAudioSource.Stop();
            }
        }
        //-- CALLBACK HANDLERS ------------------------------------------------------
        //---------------------------------------------------------------------------
    }
}
