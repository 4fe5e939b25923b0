/*
 * Drives a scrolling episode map in Unity, where level ids fall into episodes of 40 levels each.
 * The current episode picks the background sprite, the position and level id of each pin object,
 * and which episode-specific decoration is active. LoadEpisode applies all of these from
 * CurrentEpisode, so callers must set that property before calling it. Separately, when a drag
 * ends or ValueChanged is called, the controller finds which of three map part objects lies
 * nearest a center object and asks the shared audio controller for that part's atmosphere track.
 */
using Assets.Scripts.Game.Views;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Controllers
{
    public class EpisodeController : MonoBehaviour, IEndDragHandler
    {
        /// <summary>
        /// Level data for the episode; nothing in this class reads or fills it.
        /// </summary>
        public List<LevelDTO> EpisodeLevels;
        /// <summary>
        /// One sprite per episode, in episode order: element 0 belongs to episode value 1.
        /// </summary>
        public Sprite[] EpisodeBackgrounds;
        public Image CurrentEpisodeBackground;
        /// <summary>
        /// Pin objects, one per level slot of an episode; slot i shows level 40*(episode-1)+i+1.
        /// </summary>
        public GameObject[] LevelPins;
        /// <summary>
        /// Reference point for the nearest-part distance check; only its world position is read.
        /// </summary>
        public GameObject CenterObject;
        public GameObject Part1Object;
        public GameObject Part2Object;
        public GameObject Part3Object;
        public ScrollRect MapScroll;
        /// <summary>
        /// One decoration root per episode, in episode order; SetEpisodeSpecificObjects turns on
        /// only the entry for the current episode.
        /// </summary>
        public Transform[] EpisodeSpecificObjects;
        /// <summary>
        /// The map content that FocusCameraOnLevelPin moves, so its local position decides which
        /// stretch of the map is in view.
        /// </summary>
        public Transform MapItem;
        public GameObject BonusRewardIndicatorObject;
        public GameObject BossPin;
        [SerializeField]
        public MapPinDictionary MapPinImagesDictionary = new MapPinDictionary();
        /// <summary>
        /// Not assigned or read anywhere in this class.
        /// </summary>
        private GameObject nearGameObject;
        /// <summary>
        /// Candidate objects for the nearest-part check, built in OnEnable.
        /// </summary>
        private List<GameObject> distanceList;

        /// <summary>
        /// Map scroll offsets keyed by level id 0 to 120, read by FocusCameraOnLevelPin. The bands
        /// of y values repeat for every 40 ids: for example, ids 11 to 20 give -1151, 21 to 30 give
        /// -1890, and 31 to 40 give -2283. Any id outside 0 to 120 makes the lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, Vector2> _episodeMapOpeningLocations = new Dictionary<int, Vector2>
        {
            {0, Vector2.zero},
            {1, Vector2.zero},
            {2, Vector2.zero},
            {3, Vector2.zero},
            {4, Vector2.zero},
            {5, Vector2.zero},
            {6, Vector2.zero},
            {7, Vector2.zero},
            {8, Vector2.zero},
            {9, Vector2.zero},
            {10, Vector2.zero},
            {11, new Vector2(0f,-1151f)},
            {12, new Vector2(0f,-1151f)},
            {13, new Vector2(0f,-1151f)},
            {14, new Vector2(0f,-1151f)},
            {15, new Vector2(0f,-1151f)},
            {16, new Vector2(0f,-1151f)},
            {17, new Vector2(0f,-1151f)},
            {18, new Vector2(0f,-1151f)},
            {19, new Vector2(0f,-1151f)},
            {20, new Vector2(0f,-1151f)},
            {21, new Vector2(0f,-1890f)},
            {22, new Vector2(0f,-1890f)},
            {23, new Vector2(0f,-1890f)},
            {24, new Vector2(0f,-1890f)},
            {25, new Vector2(0f,-1890f)},
            {26, new Vector2(0f,-1890f)},
            {27, new Vector2(0f,-1890f)},
            {28, new Vector2(0f,-1890f)},
            {29, new Vector2(0f,-1890f)},
            {30, new Vector2(0f,-1890f)},
            {31, new Vector2(0f,-2283f)},
            {32, new Vector2(0f,-2283f)},
            {33, new Vector2(0f,-2283f)},
            {34, new Vector2(0f,-2283f)},
            {35, new Vector2(0f,-2283f)},
            {36, new Vector2(0f,-2283f)},
            {37, new Vector2(0f,-2283f)},
            {38, new Vector2(0f,-2283f)},
            {39, new Vector2(0f,-2283f)},
            {40, new Vector2(0f,-2283f)},
            {41, Vector2.zero},
            {42, Vector2.zero},
            {43, Vector2.zero},
            {44, Vector2.zero},
            {45, Vector2.zero},
            {46, Vector2.zero},
            {47, Vector2.zero},
            {48, Vector2.zero},
            {49, Vector2.zero},
            {50, Vector2.zero},
            {51, Vector2.zero},
            {52, new Vector2(0f,-1151f)},
            {53, new Vector2(0f,-1151f)},
            {54, new Vector2(0f,-1151f)},
            {55, new Vector2(0f,-1151f)},
            {56, new Vector2(0f,-1151f)},
            {57, new Vector2(0f,-1151f)},
            {58, new Vector2(0f,-1151f)},
            {59, new Vector2(0f,-1151f)},
            {60, new Vector2(0f,-1151f)},
            {61, new Vector2(0f,-1151f)},
            {62, new Vector2(0f,-1890f)},
            {63, new Vector2(0f,-1890f)},
            {64, new Vector2(0f,-1890f)},
            {65, new Vector2(0f,-1890f)},
            {66, new Vector2(0f,-1890f)},
            {67, new Vector2(0f,-1890f)},
            {68, new Vector2(0f,-1890f)},
            {69, new Vector2(0f,-1890f)},
            {70, new Vector2(0f,-1890f)},
            {71, new Vector2(0f,-1890f)},
            {72, new Vector2(0f,-2283f)},
            {73, new Vector2(0f,-2283f)},
            {74, new Vector2(0f,-2283f)},
            {75, new Vector2(0f,-2283f)},
            {76, new Vector2(0f,-2283f)},
            {77, new Vector2(0f,-2283f)},
            {78, new Vector2(0f,-2283f)},
            {79, new Vector2(0f,-2283f)},
            {80, new Vector2(0f,-2283f)},
            {81, Vector2.zero},
            {82, Vector2.zero},
            {83, Vector2.zero},
            {84, Vector2.zero},
            {85, Vector2.zero},
            {86, Vector2.zero},
            {87, Vector2.zero},
            {88, Vector2.zero},
            {89, Vector2.zero},
            {90, Vector2.zero},
            {91, Vector2.zero},
            {92, new Vector2(0f,-1151f)},
            {93, new Vector2(0f,-1151f)},
            {94, new Vector2(0f,-1151f)},
            {95, new Vector2(0f,-1151f)},
            {96, new Vector2(0f,-1151f)},
            {97, new Vector2(0f,-1151f)},
            {98, new Vector2(0f,-1151f)},
            {99, new Vector2(0f,-1151f)},
            {100, new Vector2(0f,-1151f)},
            {101, new Vector2(0f,-1151f)},
            {102, new Vector2(0f,-1890f)},
            {103, new Vector2(0f,-1890f)},
            {104, new Vector2(0f,-1890f)},
            {105, new Vector2(0f,-1890f)},
            {106, new Vector2(0f,-1890f)},
            {107, new Vector2(0f,-1890f)},
            {108, new Vector2(0f,-1890f)},
            {109, new Vector2(0f,-1890f)},
            {110, new Vector2(0f,-1890f)},
            {111, new Vector2(0f,-1890f)},
            {112, new Vector2(0f,-2283f)},
            {113, new Vector2(0f,-2283f)},
            {114, new Vector2(0f,-2283f)},
            {115, new Vector2(0f,-2283f)},
            {116, new Vector2(0f,-2283f)},
            {117, new Vector2(0f,-2283f)},
            {118, new Vector2(0f,-2283f)},
            {119, new Vector2(0f,-2283f)},
            {120, new Vector2(0f,-2283f)}
        };

        /// <summary>
        /// Local pin positions for level ids 1 to 120 in three blocks of 40. Within each block, y
        /// climbs from about -1365 to about 1200, so the first level of an episode sits at the
        /// bottom of the map.
        /// </summary>
        private Dictionary<int, Vector2> _levelPinLocationsDictionary = new Dictionary<int, Vector2>
        {
            {1, new Vector2(90f, -1364f)},
            {2, new Vector2(51f, -1264f)},
            {3, new Vector2(-66f, -1197f)},
            {4, new Vector2(-62f, -1060f)},
            {5, new Vector2(61f, -1023f)},
            {6, new Vector2(193f, -1003f)},
            {7, new Vector2(266f, -924f)},
            {8, new Vector2(138f, -886f)},
            {9, new Vector2(4f, -847f)},
            {10, new Vector2(-32f, -747f)},
            {11, new Vector2(-105f, -657f)},
            {12, new Vector2(-41f, -581f)},
            {13, new Vector2(33f, -514f)},
            {14, new Vector2(28f, -419f)},
            {15, new Vector2(96f, -292f)},
            {16, new Vector2(108f, -193f)},
            {17, new Vector2(16f, -144f)},
            {18, new Vector2(-38f, -68f)},
            {19, new Vector2(61f, -2f)},
            {20, new Vector2(158f, 36f)},
            {21, new Vector2(112f, 115f)},
            {22, new Vector2(6f, 132f)},
            {23, new Vector2(-101f, 180f) },
            {24, new Vector2(-141f, 269f) },
            {25, new Vector2(-62f, 349f) },
            {26, new Vector2(110f, 435f) },
            {27, new Vector2(55f, 509f) },
            {28, new Vector2(-26f, 533f) },
            {29, new Vector2(-62f, 610f) },
            {30, new Vector2(12f, 660f) },
            {31, new Vector2(103f, 704f) },
            {32, new Vector2(145f, 793f) },
            {33, new Vector2(59f, 853f) },
            {34, new Vector2(-57f, 865f) },
            {35, new Vector2(-166f, 885f) },
            {36, new Vector2(-167f, 978f) },
            {37, new Vector2(-83f, 1031f) },
            {38, new Vector2(1f, 1101f) },
            {39, new Vector2(80f, 1175f) },
            {40, new Vector2(176f, 1240f) },

            {41, new Vector2(26f, -1351f)},
            {42, new Vector2(-90f, -1319f)},
            {43, new Vector2(-95f, -1224f)},
            {44, new Vector2(47f, -1192f)},
            {45, new Vector2(165f, -1202f)},
            {46, new Vector2(214f, -1116f)},
            {47, new Vector2(93f, -1069f)},
            {48, new Vector2(82f, -967f)},
            {49, new Vector2(-10f, -921f)},
            {50, new Vector2(-109f, -866f)},
            {51, new Vector2(-189f, -808f)},
            {52, new Vector2(-165f, -709f)},
            {53, new Vector2(-29f, -653f)},
            {54, new Vector2(170f, -521f)},
            {55, new Vector2(17f, -449f)},
            {56, new Vector2(-136f, -377f)},
            {57, new Vector2(-200f, -282f)},
            {58, new Vector2(-95f, -250f)},
            {59, new Vector2(39f, -241f)},
            {60, new Vector2(172f, -206f)},
            {61, new Vector2(221f, -101f)},
            {62, new Vector2(81f, -58f)},
            {63, new Vector2(-82f, -28f)},
            {64, new Vector2(16f, 59f)},
            {65, new Vector2(-95f, 117f)},
            {66, new Vector2(-163f, 262f) },
            {67, new Vector2(-72f, 346f) },
            {68, new Vector2(-23f, 434f) },
            {69, new Vector2(-161f, 488f) },
            {70, new Vector2(-156f, 576f) },
            {71, new Vector2(-35f, 621f) },
            {72, new Vector2(102f, 628f) },
            {73, new Vector2(247f, 673f) },
            {74, new Vector2(213f, 768f) },
            {75, new Vector2(100f, 815f) },
            {76, new Vector2(-16f, 817f) },
            {77, new Vector2(-124f, 913f) },
            {78, new Vector2(-16f, 976f) },
            {79, new Vector2(32f, 1068f) },
            {80, new Vector2(17f, 1169f) },

            {81, new Vector2(36f, -1365f)},
            {82, new Vector2(102f, -1275f)},
            {83, new Vector2(178f, -1198f)},
            {84, new Vector2(201f, -1100f)},
            {85, new Vector2(99f, -1070f)},
            {86, new Vector2(-5f, -1095f)},
            {87, new Vector2(-110f, -1069f)},
            {88, new Vector2(-220f, -1042f)},
            {89, new Vector2(-212f, -934f)},
            {90, new Vector2(-122f, -871f)},
            {91, new Vector2(-33f, -824f)},
            {92, new Vector2(36f, -750f)},
            {93, new Vector2(-24f, -655f)},
            {94, new Vector2(-9f, -525f)},
            {95, new Vector2(16f, -424f)},
            {96, new Vector2(22f, -331f)},
            {97, new Vector2(-32f, -249f)},
            {98, new Vector2(-111f, -189f)},
            {99, new Vector2(-118f, -92f)},
            {100, new Vector2(-24f, -56f)},
            {101, new Vector2(67f, -21f)},
            {102, new Vector2(158f, 8f)},
            {103, new Vector2(151f, 105f)},
            {104, new Vector2(64f, 153f) },
            {105, new Vector2(-31f, 189f) },
            {106, new Vector2(-141f, 205f) },
            {107, new Vector2(-175f, 374f) },
            {108, new Vector2(-81f, 461f) },
            {109, new Vector2(-20f, 542f) },
            {110, new Vector2(-89f, 610f) },
            {111, new Vector2(-205f, 664f) },
            {112, new Vector2(-97f, 702f) },
            {113, new Vector2(0f, 727f) },
            {114, new Vector2(110f, 740f) },
            {115, new Vector2(220f, 774f) },
            {116, new Vector2(241f, 872f) },
            {117, new Vector2(183f, 948f) },
            {118, new Vector2(36f, 981f) },
            {119, new Vector2(-32f, 1056f) },
            {120, new Vector2(-31f, 1182f) },
        };

        /// <summary>
        /// Offsets keyed only by every fifth level id, 5 to 120. Any lookup with an id that is not
        /// a multiple of 5 in that range throws.
        /// </summary>
        public Dictionary<int, Vector2> BonusRewardIndicatorLocationsDictionary = new Dictionary<int, Vector2>
        {
            {5, new Vector2(40.7f, -38.1f)},
            {10, new Vector2(59.6f, -11.4f)},
            {15,new Vector2(52.7f, -17.6f)},
            {20,new Vector2(-56.7f, 14.2f)},
            {25,new Vector2(-63.3f, 14.3f)},
            {30,new Vector2(55.1f, -14.3f)},
            {35,new Vector2(-49f, 27.2f)},
            {40,new Vector2(57f, -20f)},
            {45,new Vector2(67f, -26f)},
            {50,new Vector2(-69f, -25f)},
            {55,new Vector2(66f, 19f)},
            {60,new Vector2(66f, -5f)},
            {65,new Vector2(61f, 20f)},
            {70,new Vector2(-70f, 2f)},
            {75,new Vector2(43f, 44f)},
            {80,new Vector2(-2f, 117f)},
            {85,new Vector2(21f, 66f)},
            {90,new Vector2(-72f, 20f)},
            {95,new Vector2(-76f, 28f)},
            {100,new Vector2(58f, -41f)},
            {105,new Vector2(-43f, -66f)},
            {110,new Vector2(71f,20f)},
            {115,new Vector2(-58f, 48f)},
            {120,new Vector2(-2f, 112f)},
        };

        /// <summary>
        /// Entries exist only for VeryEasy, Easy and Medium. An indexer lookup for any other
        /// episode type throws KeyNotFoundException.
        /// </summary>
        public Dictionary<EpisodeTypes, Vector2> BossPinEyesLocationsDictionary = new Dictionary<EpisodeTypes, Vector2>
        {
            {EpisodeTypes.VeryEasy, new Vector2(0f,-8.1f)},
            {EpisodeTypes.Easy, new Vector2(0f,-16f)},
            {EpisodeTypes.Medium, new Vector2(0f,-7.1f)},
        };

        /// <summary>
        /// Uniform scale per episode type, with the same three keys as the eye location table.
        /// </summary>
        public Dictionary<EpisodeTypes, Vector3> BossPinEyesScaleDictionary = new Dictionary<EpisodeTypes, Vector3>
        {
            {EpisodeTypes.VeryEasy, Vector3.one *0.18f},
            {EpisodeTypes.Easy, Vector3.one *0.18f},
            {EpisodeTypes.Medium, Vector3.one *0.22f},
        };

        /// <summary>
        /// Static, so a subscriber hears starts from any instance and must unsubscribe itself to
        /// avoid being kept alive.
        /// </summary>
        public static event Action<EpisodeTypes> EpisodeStarted;
        /// <summary>
        /// Episode number read by every map-setup method below. The code subtracts 1 from it to get
        /// array indexes, so value 1 maps to element 0.
        /// </summary>
        public EpisodeTypes CurrentEpisode { get; set; }

        /// <summary>
        /// Reads the singleton on each access rather than caching it, so it picks up whatever
        /// instance is current.
        /// </summary>
        private PouSmash _pouSmash => PouSmash.Instance;

        /// <summary>
        /// Rebuilds the candidate list on every enable, so it always holds the three part objects
        /// as they are assigned at that moment.
        /// </summary>
        private void OnEnable()
        {
            distanceList = new List<GameObject>();
            distanceList.Add(Part1Object);
            distanceList.Add(Part2Object);
            distanceList.Add(Part3Object);
        }
        /// <summary>
        /// Integer division groups ids into blocks of 40 and then adds 1. For example, id 40 gives
        /// 39/40+1 = 1, and id 41 gives 40/40+1 = 2. An id of 0 also gives 1, because C# division
        /// truncates -1/40 to 0.
        /// </summary>
        public EpisodeTypes DetermineEpisodeFromLevelId(int levelId)
        {
            return (EpisodeTypes)((levelId - 1) / 40 + 1);
        }
        /// <summary>
        /// Runs the whole episode setup from CurrentEpisode: it assigns pin level ids, shows the
        /// map, then sets the background, pin positions and decorations.
        /// </summary>
        public void LoadEpisode()
        {
            DetermineLevelIdsForLevelItems();
            _pouSmash.MapPanelView.ShowEpisodeMap();
            SetEpisodeBackgroundSprite();
            SetLevelPinLocations();
            SetEpisodeSpecificObjects(CurrentEpisode);
        }

        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing has subscribed.
        /// </summary>
        public void FireEpisodeStarted(EpisodeTypes episodeType)
        {
            EpisodeStarted?.Invoke(episodeType);
        }

        /// <summary>
        /// Passes through to the map panel view, without any of LoadEpisode's setup.
        /// </summary>
        public void ShowEpisodeMap()
        {
            PouSmash.Instance.MapPanelView.ShowEpisodeMap();
        }
        public void HideEpisodeMap()
        {
            PouSmash.Instance.MapPanelView.HideEpisodeMap();
        }
        /// <summary>
        /// Throws IndexOutOfRangeException unless EpisodeBackgrounds holds at least as many sprites
        /// as the episode value.
        /// </summary>
        public void SetEpisodeBackgroundSprite()
        {
            CurrentEpisodeBackground.sprite = EpisodeBackgrounds[(int)CurrentEpisode - 1];
        }
        /// <summary>
        /// Moves each pin to its stored position for the current episode.
        /// </summary>
        public void SetLevelPinLocations()
        {

            for (int i = 0; i < LevelPins.Length; i++)
            {
                // Key for slot i. For example, episode 2 with i = 0 gives 40*1+0+1 = 41, which
                // maps to (26, -1351). A pin whose key has no entry keeps its existing position,
                // so pins beyond the 40th slot are not moved.
                if (_levelPinLocationsDictionary.ContainsKey(40 * ((int)CurrentEpisode - 1) + i + 1))
                {
                    LevelPins[i].transform.localPosition = _levelPinLocationsDictionary[40 * ((int)CurrentEpisode - 1) + i + 1];
                }
            }
        }
        public void SetBonusLevelPin(int bonusLevelId)
        {
        }
        /// <summary>
        /// Moves MapItem to the stored offset for the level id. Ids in the same band of about ten
        /// levels give the same offset.
        /// </summary>
        public void FocusCameraOnLevelPin(int levelID)
        {
            MapItem.transform.localPosition = _episodeMapOpeningLocations[levelID];
        }
        /// <summary>
        /// Activates only the decoration whose index equals the episode value minus 1 and
        /// deactivates all the others.
        /// </summary>
        public void SetEpisodeSpecificObjects(EpisodeTypes episodeType)
        {
            for (int i = 0; i < EpisodeSpecificObjects.Length; i++)
            {
                if ((int)(episodeType - 1) == i)
                {
                    EpisodeSpecificObjects[i].gameObject.SetActive(true);
                }
                else
                {
                    EpisodeSpecificObjects[i].gameObject.SetActive(false);
                }
            }
            // Activates the same entry again. If the episode value minus 1 falls outside the
            // array, this line throws even though the loop does not.
            EpisodeSpecificObjects[(int)(episodeType - 1)].gameObject.SetActive(true);
        }
        /// <summary>
        /// Writes each pin's level id with the same formula that SetLevelPinLocations uses for its
        /// lookup key, so a pin's id matches its position.
        /// </summary>
        public void DetermineLevelIdsForLevelItems()
        {
            for (int i = 0; i < LevelPins.Length; i++)
            {
                // For example, episode 3 and slot i = 4 give 2*40+5 = 85. Convert.ToByte throws
                // OverflowException for results above 255, so the episode value and pin count must
                // keep ids at or below that.
                LevelPins[i].GetComponent<LevelItemView>().LevelId = Convert.ToByte((byte)((int)CurrentEpisode - 1) * 40 + (i + 1));
            }
        }
        /// <summary>
        /// Plays the atmosphere track 1, 2 or 3 for the nearest part. When no part is in range, the
        /// null name falls to the default case and the audio is left unchanged.
        /// </summary>
        private void CheckWhichPartOfMapIsNear()
        {
            switch (FindNearestObjectName(distanceList))
            {
                // The cases compare against the scene objects' name strings, not the field names,
                // so renaming those objects in the scene silently stops their track from playing.
                case "Part1Object":
                    _pouSmash.AudioController.PlayMapAtmosphereAudio(1);
                    break;
                case "Part2Object":
                    _pouSmash.AudioController.PlayMapAtmosphereAudio(2);
                    break;
                case "Part3Object":
                    _pouSmash.AudioController.PlayMapAtmosphereAudio(3);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A linear scan that keeps the closest object. Because the comparison is a strict
        /// less-than, the earlier object in the list wins a tie.
        /// </summary>
        private string FindNearestObjectName(List<GameObject> objectList)
        {
            GameObject nearest = null;
            // Starting at 10 sets a range limit: only objects closer than 10 world units to
            // CenterObject can be chosen, otherwise the result is null.
            float min = 10;
            foreach (GameObject go in objectList)
            {
                float dist = Vector3.Distance(CenterObject.transform.position, go.transform.position);
                if (dist < min)
                {
                    min = dist;
                    nearest = go;
                }
            }
            return nearest == null ? null : nearest.name;
        }

        /// <summary>
        /// Called by Unity's event system when a drag on this object ends, so the atmosphere is
        /// rechecked after the player moves the map.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            CheckWhichPartOfMapIsNear();
        }
        /// <summary>
        /// Public and parameterless, so it can be hooked to a UI event to repeat the same check
        /// while the view changes.
        /// </summary>
        public void ValueChanged()
        {
            CheckWhichPartOfMapIsNear();
        }
        /// <summary>
        /// Turns the ScrollRect component on or off, which blocks or allows scrolling the map
        /// without hiding it.
        /// </summary>
        public void SetMapScrollStatus(bool isEnabled)
        {
            MapScroll.enabled = isEnabled;
        }


        /// <summary>
        /// A non-generic subclass marked Serializable, so Unity can serialize
        /// MapPinImagesDictionary's string-to-sprite pairs.
        /// </summary>
        [Serializable]
        public class MapPinDictionary : SerializableDictionary<string, Sprite>
        {
        }
    }
}
