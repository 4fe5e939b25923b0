/*
 * Declares concrete serializable dictionary types mapping cinematic types to interaction types,
 * and interaction types to game objects.
 */
using System;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    [Serializable]
    public class CinematicInteractionsDictionary : SerializableDictionary<CinematicType, CinematicInteractionType> { }

    [Serializable]
    public class CinematicInteractionObjectsDictionary : SerializableDictionary<CinematicInteractionType, GameObject> { }
}
