/*
 * Shows a panel with a title and hides it again on either choice. Continuing also calls
 * GamePanelView.StartGame(false), while returning to the main menu only hides the panel.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

public class FinishGameController : MonoBehaviour
{
    public Text Title;
    public void ShowFinishGame(string title)
    {
        gameObject.SetActive(true);
        Title.text = title;
    }

    public void CloseAndContinue()
    {
        gameObject.SetActive(false);
        PouSmash.Instance.GamePanelView.StartGame(false);
    }

    public void CloseAndReturnMainMenu()
    {
        gameObject.SetActive(false);
    }
}
