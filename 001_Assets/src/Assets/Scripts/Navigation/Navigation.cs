/*
 * Holds inspector-assigned panel and popup manager references.
 */
using UnityEngine;

namespace Assets.Scripts.Navigation
{
  public class Navigation : MonoBehaviour
  {
    public PanelManager PanelManager;
    public PopupManager PopupManager;
  }
}
