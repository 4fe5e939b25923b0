using Assets.Scripts.Game.Views;
using UnityEngine;

namespace Assets.Scripts.Game.Map
{
    // The chakra (episode) buttons of the island map; remembers the one pressed last.
    public class ChakraButtonsController : MonoBehaviour
    {
        [HideInInspector]
        public EpisodeItemView PressedEpisodeItemView;
    }
}
