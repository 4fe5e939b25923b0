/*
 * Resolves server and asset-bundle base URLs for the environment chosen in ClientEnvironment and
 * publishes itself through the static Instance set in Awake. Awake builds two maps keyed by
 * environment. AssetBundleUrl and ServerUrl look up the current environment and fall back to
 * string.Empty. ServerStatusUrl and AssetBundleBaseUrl use the Local server entry only for Local
 * and a fixed address otherwise. The release (Pou) entries can be replaced at runtime through the
 * two setters, which must run after Awake because both maps are null until then.
 */
using System.Collections.Generic;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class ClientEnvironmentController : MonoBehaviour
    {
        public static ClientEnvironmentController Instance;
        public ClientEnvironment ClientEnvironment;

        public string ClientVersion;
      
        public const string OpenGraphServerUrl = "";
        public const string PaymentOpenGraphServerUrl = "";

        private Dictionary<ClientEnvironment, string> _assetBundleUrl;
        private Dictionary<ClientEnvironment, string> _serverUrl;

        public string AssetBundleUrl
        {
            get
            {
                // Awake adds no Local entry to this map, so in the Local environment this returns
                // string.Empty.
                if (!_assetBundleUrl.ContainsKey(ClientEnvironment))
                    return string.Empty;

                return _assetBundleUrl[ClientEnvironment];
            }
        }

        public string ServerUrl
        {
            get
            {
                // Awake adds Test, Pou and Local, so the empty fallback only applies to an
                // environment missing from the map.
                if (!_serverUrl.ContainsKey(ClientEnvironment))
                    return string.Empty;

                return _serverUrl[ClientEnvironment];
            }
        }

        public string ServerStatusUrl
        {
            // Awake always adds a Local entry, so the direct index finds it once Awake has run.
            // For every other environment the fixed address is returned, so SetReleaseServerUrl
            // does not change the status URL.
            get { return ClientEnvironment == ClientEnvironment.Local ? _serverUrl[ClientEnvironment.Local] + "/data/serverStatus.json" : "http://cdn.example/data/serverStatus.json"; }
        }

        public string AssetBundleBaseUrl
        {
            get { return ClientEnvironment == ClientEnvironment.Local ? _serverUrl[ClientEnvironment.Local] + "/assetbundles" : "https://assetbundles.example/pou_smash"; }
        }

        private void Awake()
        {
            Instance = this;

            _assetBundleUrl = new Dictionary<ClientEnvironment, string>
            {
                {ClientEnvironment.Test, string.Empty},
                {ClientEnvironment.Pou, string.Empty}
            };

            _serverUrl = new Dictionary<ClientEnvironment, string>
            {
                {ClientEnvironment.Test, "http://test-server.example:3000"},
                {ClientEnvironment.Pou, "http://release-server.example"},
                {ClientEnvironment.Local, "http://localhost:3000"}
            };
        }

        public void SetReleaseServerUrl(string url)
        {
            // Assigning through the indexer replaces the Pou entry that Awake created. Calling
            // this before Awake throws, because the map is still null.
            _serverUrl[ClientEnvironment.Pou] = url;
        }

        public void SetReleaseAssetBundleUrl(string url)
        {
            _assetBundleUrl[ClientEnvironment.Pou] = url;
        }
    }
}
