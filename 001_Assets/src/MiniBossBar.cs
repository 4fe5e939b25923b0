/*
 * UI bar for a mini boss's hit points. Enabling it shows the visuals and refills the image;
 * HideMiniBossBar and ShowMiniBossBar only toggle the visuals and leave the fill unchanged.
 */
using Assets.Scripts.Game;
using UnityEngine;
using UnityEngine.UI;

public class MiniBossBar : MonoBehaviour
{
    public Image MiniBossHitPointsImage;
    public GameObject Visuals;

    public void OnEnable()
    {
        InitializeMiniBossBar();
    }

    public virtual void InitializeMiniBossBar()
    {
        // Visuals is optional; without it, only the fill is reset.
        if (Visuals != null)
        {
            Visuals.SetActive(true);
        }
        MiniBossHitPointsImage.fillAmount = 1f;
    }

    public void HideMiniBossBar()
    {
        if (Visuals != null)
        {
            Visuals.SetActive(false);
        }
    }

    public void ShowMiniBossBar()
    {
        if (Visuals != null)
        {
            Visuals.SetActive(true);
        }
    }
}
