using Assets.Scripts.Game.CharacterBehaviours.Obsadex;
using Assets.Scripts.Game.ThrowableBehaviours;

namespace Assets.Scripts.Game.CharacterBehaviours.FirstChakra.BaykokArcher
{
    public class BaykokArcherEnemyBehaviour : StandardThrowerBehaviour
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

        /// <summary>
        /// when the arrow is initiated, play its sound.
        /// </summary>
        public override void InitWeapon()
        {
            if (ThrowableAudio != null)
            {
                ThrowableAudio.PlayThrowableEffect(ThrowableAudioTypes.Throw, ThrowAudioSource, 0);
            }

            base.InitWeapon();
        }

        /// <summary>
        /// Since Baykok Archer has two different version that one of them shoots arrows and other
        /// throws stones, It's behaviour is different from others.
        /// but when the stone version is not shooting, arrow version is stopping
        /// too. And show does not occur. Thats why the PlayThrowableEffect set false here.
        /// </summary>
        public override void AttackHero(float delay = 0)
        {
            PlayThrowableEffect = false;  
            base.AttackHero(delay);
        }

        //-- CALLBACK HANDLERS ------------------------------------------------------
        //---------------------------------------------------------------------------
    }
}
