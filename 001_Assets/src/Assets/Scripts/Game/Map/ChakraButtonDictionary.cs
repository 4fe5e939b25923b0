/*
 * Serializable dictionary mapping each episode type to its episode item view.
 */
using System;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Game.Map
{
    [Serializable]
    public class ChakraButtonDictionary : SerializableDictionary<EpisodeTypes, Views.EpisodeItemView>
    {
    }
}
