/*
 * Downloads one asset bundle over HTTP when the component starts, then loads a prefab from it and
 * spawns a copy. Start launches the coroutine, which waits for the request, logs the error and
 * stops if the request failed, and otherwise takes the bundle from the download handler. The
 * prefab's enemy behaviour is switched off and the prefab is moved before cloning, so the spawned
 * copy inherits both changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine.Analytics;
using AssetBundles;
using UnityEngine.Networking;

public class AssetBundleTry : MonoBehaviour
{
    public bool isAndroid = false;
    public string RequiredBundleName;
    public string BundleURL;

    // Use this for initialization
    public void Start()
    {
        StartCoroutine(StartDownloadWithWebRequest(RequiredBundleName, 0));
    }

    private byte[] MyDecription(byte[] binary)
    {
        byte[] decryptedbytes = new byte[1024];

        return decryptedbytes;
    }

    IEnumerator StartDownloadWithWebRequest(string assetBundleName, int version)
    {
        Debug.Log("DATAPATH: " + Application.dataPath);

        Debug.Log("HULA");

        string webUri = isAndroid ? "https://bundles.example/pou_smash/baykok_bundle/baykok_bundle" : "https://bundles.example/pou_smash/Windows/baykok_bundle/baykok_bundle";
        webUri = "https://bundles.example/pou_smash/Android/baykok_bundle/baykok_bundle";

        Debug.Log("webUri: " + webUri);

        AssetBundle bundle;
        // The second argument is a CRC, and 0 skips the checksum check on the downloaded bundle.
        using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(webUri, 0))
        {
            yield return www.Send();

            if (www.error != null)
            {
                Debug.Log("ERROR:   " + www.error);
                yield break;
            }

            bundle = DownloadHandlerAssetBundle.GetContent(www);
        }

        Debug.Log("OHARA");
        GameObject go = bundle.LoadAsset<GameObject>("Baykok");
        go.GetComponent<BaykokEnemyBehaviour>().enabled = false;
        // Unloading with false frees the bundle but keeps already loaded assets such as go usable
        // for the lines below.
        bundle.Unload(false);
        go.transform.Translate(new Vector3(2, 0, 0));
        Instantiate(go);
    }
}
