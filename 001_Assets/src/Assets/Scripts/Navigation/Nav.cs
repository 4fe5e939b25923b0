/*
 * Static, lazily cached access to the popup, panel and notice managers in the scene; each getter
 * searches with FindObjectOfType only while its cache is null. Only Popup can also be assigned
 * directly.
 */
using Assets.Scripts.Navigation;
using UnityEngine;

namespace Assets.Scripts.Navigation
{
  public class Nav : Navigation
  {
    protected void Awake()
    {
    }

    private static PopupManager _popup;
    public static PopupManager Popup
    {
      get
      {
        // A destroyed Unity object compares equal to null, so a destroyed manager triggers a fresh
        // scene search.
        if (_popup == null )
        {
          _popup = FindObjectOfType<PopupManager>();
        }
        return _popup;
      }
      set
      {
        _popup = value;
      }
    }

    private static PanelManager _panel;
    public static PanelManager Panel
    {
      get
      {
        if (_panel == null)
        {
          _panel = FindObjectOfType<PanelManager>();
        }
        return _panel;
      }
    }

    private static NoticeManager _notice;
    public static NoticeManager Notice
    {
      get
      {
        if (_notice == null)
        {
          _notice = FindObjectOfType<NoticeManager>();
        }
        return _notice;
      }
    }

    public static void HandleEscapeButton()
    {
    }
  }
}
