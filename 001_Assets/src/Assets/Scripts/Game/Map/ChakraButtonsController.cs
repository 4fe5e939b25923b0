using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game.Map
{
    // The chakra (episode) buttons of the island map; remembers the one pressed last.
    // Each time the island map opens, the chakras reached open and the others stay locked;
    // a chakra newly reached opens once its lock has opened (after the map's popups).
    public class ChakraButtonsController : MonoBehaviour
    {
        [HideInInspector]
        public EpisodeItemView PressedEpisodeItemView;

        private void Awake()
        {
            GetComponentInParent<IslandMapController>().IslandMapOpened += ArrangeChakraButtons;
        }

        private void ArrangeChakraButtons()
        {
            EpisodeTypes maxReachedEpisode = PousmashUtil.GetMaxReachedEpisode(PouSmash.Instance.UserData.UserProgress.MaxAchievedLevelId);

            foreach (EpisodeItemView item in GetComponentsInChildren<EpisodeItemView>(true))
            {
                if (item.EpisodeType <= maxReachedEpisode && !item.ShouldPlayLockAnimation())
                    item.OpenButton();
                else
                    item.CloseButton();

                item.CheckLockAnimation(() => item.PlayLockAnimation(item.OpenButton));
            }
        }
    }
}
