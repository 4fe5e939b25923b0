namespace Assets.Scripts.Game.CharacterBehaviours.Bosses
{
    /// <summary>
    /// The second episode's boss: attacks and is interrupted as Ani is.
    /// </summary>
    public class SansheeBossBehaviour : AniBossBehaviour
    {
        // Animation event at the end of Sanshee's one-shot clips: its shield stops flashing unless an attack is under way.
        public void AnimationEnded()
        {
            if (_isEnraging || _isAttacking)
            {
                return;
            }

            ManageBossShieldVisual(BossShieldStatus.NoHit);
        }
    }
}
