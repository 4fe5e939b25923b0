/*
 * Looks up prefab GameObjects by name from lists filled in the Unity inspector. There is one list
 * per episode, plus one list for miscellaneous objects and one for throwables. GetEnemyResource
 * picks the list with a switch on the episode and matches names while ignoring case.
 * GetMiscResource and GetThrowableResource each search a single list with exact, case-sensitive
 * matching. Every lookup is a linear List.Find that returns the first entry whose Name matches.
 */
using System;
using System.Collections.Generic;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class AssetManager : MonoBehaviour
{
    public Dictionary<string, EnemyResource> EnemyPrefabDictionary;
    public List<EnemyResource> Episode1EnemyPrefabs;
    public List<EnemyResource> Episode2EnemyPrefabs;
    public List<EnemyResource> Episode3EnemyPrefabs;
    public List<EnemyResource> Episode4EnemyPrefabs;
    public List<EnemyResource> Episode5EnemyPrefabs;
    public List<EnemyResource> Episode6EnemyPrefabs;
    public List<EnemyResource> Episode7EnemyPrefabs;
    public List<EnemyResource> MiscGameObjects;
    public List<EnemyResource> Throwables;
    public Texture2D[] BackgroundTextures;

    /// <summary>
    /// Serializable, so Unity shows and saves these name/prefab pairs in the inspector lists; Name
    /// is the key that every lookup method compares against.
    /// </summary>
    [Serializable]
    public class EnemyResource
    {
        public string Name;
        public GameObject EnemyPrefab;

        /// <summary>
        /// Sets only the prefab and leaves Name unset, so an entry built this way needs a Name
        /// before any lookup scans it.
        /// </summary>
        public EnemyResource(GameObject mainPrefab)
        {
            EnemyPrefab = mainPrefab;
        }
    }

    /// <summary>
    /// Episode_01 through Episode_07 each map to their own list, and any other enum value logs an
    /// error and returns null. Names are compared with OrdinalIgnoreCase, so "Goblin" and "goblin"
    /// select the same entry, and among duplicates the first in the list wins.
    /// </summary>
    public GameObject GetEnemyResource(EpisodeTypes episodeType, string name)
    {
        GameObject prefab;

        switch (episodeType)
        {
            case EpisodeTypes.Episode_01:
                prefab = Episode1EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            case EpisodeTypes.Episode_02:
                prefab = Episode2EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            case EpisodeTypes.Episode_03:
                prefab = Episode3EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            case EpisodeTypes.Episode_04:
                prefab = Episode4EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            case EpisodeTypes.Episode_05:
                prefab = Episode5EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            case EpisodeTypes.Episode_06:
                prefab = Episode6EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            case EpisodeTypes.Episode_07:
                prefab = Episode7EnemyPrefabs.Find(x => x.Name.Equals(name,
                    StringComparison.OrdinalIgnoreCase)).EnemyPrefab;
                break;
            default:
                Debug.LogError("Couldn't find the asset in asset manager!!!");
                prefab = null;
                break;
        }

        return prefab;
    }

    /// <summary>
    /// Calls string.Equals without a comparison type, so matching here is ordinal and
    /// case-sensitive, unlike GetEnemyResource.
    /// </summary>
    public GameObject GetMiscResource(string name)
    {
        var target = MiscGameObjects.Find(x => x.Name.Equals(name)).EnemyPrefab;
        return target;
    }

    public GameObject GetThrowableResource(string name)
    {
        // Uses the same rule as GetMiscResource: an exact, case-sensitive match where the first
        // matching entry wins.
        return Throwables.Find(x => x.Name.Equals(name)).EnemyPrefab;
    }
}
