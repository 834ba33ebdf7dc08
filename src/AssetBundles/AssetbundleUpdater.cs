/*
 * Downloads newer resources from the resource server into the persistent data folder, where
 * AssetBundleManager reads them before the shipped copies. The coroutine reads the local version
 * file, fetches the server's, and stops unless the server's is newer. It then fetches the manifest
 * bundle and downloads each bundle the manifest lists. Only after every bundle is saved does it
 * write the manifest and, last, the version file, so a failed download leaves the old version in
 * place and the next check starts over.
 */
using System.Collections;
using GameChannel;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Compares the resource server's res_version.bytes with the local one; when the server's is
    /// newer, downloads the manifest bundle and every bundle it lists into the persistent folder,
    /// then writes the new version there. The server's files mirror the streaming assets.
    /// </summary>
    public class AssetbundleUpdater : MonoBehaviour
    {
        public const string RES_VERSION_FILE = "res_version.bytes";

        public void StartCheckUpdate()
        {
            StartCoroutine(CheckUpdate());
        }

        private IEnumerator CheckUpdate()
        {
            // The {0} in SERVER_RESOURCE_ADDR takes the app version. File names are appended as
            // they are, so the address must end with its own separator.
            string serverAddr = string.Format(Setting.SERVER_RESOURCE_ADDR, Singleton<ChannelManager>.instance.appVersion);
            ResourceWebRequester request = MonoSingleton<AssetBundleManager>.Instance.RequestAssetFileAsync(RES_VERSION_FILE, false);
            yield return request;
            string localVersion = request.text;
            request.Dispose();

            WWW www = new WWW(serverAddr + RES_VERSION_FILE);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Logger.LogError("AssetbundleUpdater: server version error: " + www.error + " " + www.url);
                yield break;
            }
            string serverVersion = www.text;
            // Local "1.0.2" against server "1.0.10" compares 2 with 10 and goes on to update.
            // Equal versions stop here.
            if (!BuildUtils.CheckIsNewVersion(localVersion, serverVersion))
            {
                Debug.Log("AssetbundleUpdater: resources up to date, " + localVersion);
                yield break;
            }

            www = new WWW(serverAddr + AssetBundleManager.ManifestBundleName);
            yield return www;
            AssetBundle manifestBundle = string.IsNullOrEmpty(www.error) ? AssetBundle.LoadFromMemory(www.bytes) : null;
            if (manifestBundle == null)
            {
                Logger.LogError("AssetbundleUpdater: manifest download error: " + www.error + " " + www.url);
                yield break;
            }
            // Kept because www is replaced for each bundle, and the manifest is written only at
            // the end.
            byte[] manifestBytes = www.bytes;
            AssetBundleManifest manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            manifestBundle.Unload(false);
            foreach (string name in manifest.GetAllAssetBundles())
            {
                www = new WWW(serverAddr + name);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Logger.LogError("AssetbundleUpdater: download error: " + www.error + " " + www.url);
                    yield break;
                }
                GameUtility.SafeWriteAllBytes(AssetBundleUtility.GetPersistentDataPath(name), www.bytes);
                Debug.Log("AssetbundleUpdater: downloaded " + name);
            }
            GameUtility.SafeWriteAllBytes(AssetBundleUtility.GetPersistentDataPath(AssetBundleManager.ManifestBundleName), manifestBytes);
            GameUtility.SafeWriteAllText(AssetBundleUtility.GetPersistentDataPath(RES_VERSION_FILE), serverVersion);
            Debug.Log("AssetbundleUpdater: resources updated to " + serverVersion);
        }
    }
}
