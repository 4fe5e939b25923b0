using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Effects.ShieldEffects.Base
{
    /// <summary>
    /// The shield's health bar, full at the health the shield had when the level started.
    /// </summary>
    public class ShieldHealthController : MonoBehaviour
    {
        public Image ShieldHealthBar;

        public void DecreaseShieldHealth(int remainingHealth)
        {
            int startHealth = PouSmash.Instance.GamePanelView.ShieldView.ShieldHealth;
            ShieldHealthBar.fillAmount = startHealth > 0 ? Mathf.Clamp01((float)remainingHealth / startHealth) : 0f;
        }
    }
}
