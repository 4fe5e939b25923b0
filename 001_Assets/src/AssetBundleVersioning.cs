/*
 * Holds editor-serialized lists of asset bundle names and version numbers, grouped by episode
 * type, and looks up a bundle's version by its name. The constructor stores each new instance in a
 * static field, so other code reaches whichever instance was constructed last.
 */
using System.Collections.Generic;
using UnityEngine;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine.Analytics;

public class AssetBundleVersioning : MonoBehaviour
{
    [System.Serializable]
    public class CreaAssetBundleEditorInformation
    {
        public CreaAssetBundleEditorInformation(string n, int v, bool inc)
        {
            name = n;
            version = v;
            IncludeInCurrentBundle = inc;
        }

        public string name;
        public int version;
        public bool IncludeInCurrentBundle = true;
    }

    [System.Serializable]
    public class EpisodeAssetBundlesInformation
    {
        public PouSmashLibrary.Data.Helpers.Enums.EpisodeTypes EpisodeType;
        public CreaAssetBundleEditorInformation[] AssetBundles;
    }

    public EpisodeAssetBundlesInformation[] EpisodeAssetBundles;
    public List<string> AssetPathsToExcludeAndInclude;

    public string ExcludeAssetFolderPath;
    
    private const string m_Output_Path = "AssetBundles/Temp";
    public static AssetBundleVersioning _instance;

    public AssetBundleVersioning()
    {
        _instance = this;
    }

    /// <summary>
    /// Searches the episodes and their bundles in array order and returns the first exact,
    /// case-sensitive name match, so a duplicate name later in the arrays is never reached. With no
    /// match it logs an error and returns -1.
    /// </summary>
    public int GetAssetBundleVersion(string assetBundleName)
    {
        foreach (EpisodeAssetBundlesInformation eab in EpisodeAssetBundles)
        {
            foreach (CreaAssetBundleEditorInformation eai in eab.AssetBundles)
            {
                if (eai.name.Equals(assetBundleName))
                {
                    return eai.version;
                }
            }
        }

        Debug.LogError("Asset Bundle version couldn't be found! Make sure the name is correct!   " + assetBundleName);
        return -1;
    }
}
