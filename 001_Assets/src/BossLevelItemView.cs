/*
 * Replaces the base pin-state logic for a dedicated boss pin. It always hides the level number and
 * applies the same three-way split as LevelItemView against the highest completed level. Unlike
 * the base class, it adds no boss marker, leaves the stars where they are and does not touch the
 * bonus indicator.
 */
using Assets.Scripts.Game.Views;
using UnityEngine.UI;

public class BossLevelItemView : LevelItemView
{
    public override void SetLevelPinPlayabilities()
    {
        LevelText.gameObject.SetActive(false);
        GetComponent<Button>().enabled = true;
        IlluminateEffect.SetActive(false);
        LevelItemEffect.SetActive(false);
        ActiveImage.SetActive(false);
        DisabledImage.SetActive(false);
        SuccessImage.SetActive(false);

        if (LevelId == PouSmash.UserData.UserProgress.MaxAchievedLevelId + 1)
        {
            IlluminateEffect.SetActive(true);
            LevelItemEffect.SetActive(true);
            ActiveImage.SetActive(true);
            DisabledImage.SetActive(false);
            SuccessImage.SetActive(false);
            // When this is the next level to play, the camera is still moved to focus on this pin.
            Assets.Scripts.PouSmash.Instance.EpisodeController.FocusCameraOnLevelPin(LevelId);
        }
        else if (LevelId <= PouSmash.UserData.UserProgress.MaxAchievedLevelId)
        {
            SuccessImage.SetActive(true);
            IlluminateEffect.SetActive(false);
            DisabledImage.SetActive(false);
            ActiveImage.SetActive(false);
        }
        else if (LevelId > PouSmash.UserData.UserProgress.MaxAchievedLevelId)
        {
            DisabledImage.SetActive(true);
            IlluminateEffect.SetActive(false);
            ActiveImage.SetActive(false);
            SuccessImage.SetActive(false);
            GetComponent<Button>().enabled = false;
        }
    }
}
