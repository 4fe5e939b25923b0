/*
 * Shows and hides the island map and turns the island about its Z axis towards a chosen chakra. It
 * raises events when the map opens or closes and when a turn ends. The current angle is kept in
 * _islandAngle, so each new tween starts from where the last one stopped, even if that one was
 * cancelled midway.
 */
using Assets.Scripts.Views.Panels.MainMenu;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Map
{
    // The island (earth) map of the map panel: its chakra buttons, the store button,
    // and the island turned towards the selected chakra.
    public class IslandMapController : MonoBehaviour
    {
        public Transform Island;

        public float AnglePerEpisode = 120f;

        public float MoveTime = 0.5f;

        public MainMenuStoreButton MainMenuStoreButton;

        public ChakraButtonsController ChakraButtonsController;

        public event System.Action IslandMapOpened;

        public event System.Action IslandMapClosed;

        public event System.Action<EpisodeTypes> IslandMapMoveCompleted;

        private float _islandAngle;

        public void ShowIslandMap()
        {
            gameObject.SetActive(true);

            if (IslandMapOpened != null)
                IslandMapOpened();
        }

        public void HideIslandMap()
        {
            gameObject.SetActive(false);

            if (IslandMapClosed != null)
                IslandMapClosed();
        }

        public void MoveIslandToSelectedEpisode(EpisodeTypes episodeType)
        {
            // An episode value of 1 gives 0 degrees; with the default 120 per episode, a value of
            // 3 gives (3 - 1) * 120 = 240 degrees.
            float toAngle = ((byte)episodeType - 1) * AnglePerEpisode;

            // Cancelling first stops any tween still running on the island, so two tweens never
            // write the angle at the same time.
            LeanTween.cancel(Island.gameObject);
            LeanTween.value(Island.gameObject, angle =>
                {
                    _islandAngle = angle;
                    Island.rotation = Quaternion.Euler(0f, 0f, angle);
                }, _islandAngle, toAngle, MoveTime)
                .setOnComplete(() =>
                {
                    if (IslandMapMoveCompleted != null)
                        IslandMapMoveCompleted(episodeType);
                });
        }
    }
}
