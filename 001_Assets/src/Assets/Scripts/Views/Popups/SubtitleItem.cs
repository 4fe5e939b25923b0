/*
 * A serializable entry that pairs a cinematic type and a language with its subtitle text asset.
 */
using System;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    [Serializable]
    public class SubtitleItem
    {
        public CinematicType CinematicType;
        public SystemLanguage SubtitleLanguage;
        public TextAsset SubtitleTextAsset;
    }
}
