/*
 * Finds, opens and caches asset bundles, reading a copy in the persistent data folder before the
 * shipped streaming-assets file. ManifestBundleName must be set and Initialize run before any load
 * or unload, because those read the manifest that Initialize stores. Initialize also opens each
 * listed bundle once to map every asset path to its bundle name. LoadAssetAsync looks a path up in
 * that map, and LoadAssetBundle opens the bundle after its dependencies and caches it by name.
 * Disposing a returned loader unloads its bundle and then its dependencies, skipping any that are
 * marked resident.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
    public static class AssetBundleUtility
    {
        /// <summary>The path under the persistent data folder; null gives the folder itself.</summary>
        public static string GetPersistentDataPath(string assetPath = null)
        {
            return assetPath == null ? Application.persistentDataPath : Path.Combine(Application.persistentDataPath, assetPath);
        }
    }

    /// <summary>
    /// Loads the manifest bundle, then bundles (dependencies first) and the assets they hold. A
    /// downloaded copy in the persistent folder is read before the shipped one.
    /// </summary>
    public class AssetBundleManager : MonoSingleton<AssetBundleManager>
    {
        /// <summary>
        /// Must be set before Initialize runs. AssetbundleUpdater also uses it as the manifest's
        /// file name on the server and in the persistent folder.
        /// </summary>
        public static string ManifestBundleName;
        private AssetBundleManifest manifest;
        /// <summary>
        /// Maps an asset path, as the bundle lists it, to its bundle name. Only Initialize fills
        /// it, and a path found in two bundles keeps the later bundle.
        /// </summary>
        private readonly Dictionary<string, string> assetsPathMapping = new Dictionary<string, string>();
        private readonly Dictionary<string, AssetBundle> assetbundlesCaching = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Names of bundles that UnloadAssetBundle leaves loaded. A name may be added before its
        /// bundle is cached, or even if it never is.
        /// </summary>
        private readonly HashSet<string> assetbundleResident = new HashSet<string>();

        /// <summary>The persistent copy of a streaming-assets file when there is one, else the shipped file.</summary>
        private static string GetAssetFilePath(string file, bool streamingAssetsOnly)
        {
            string persistent = AssetBundleUtility.GetPersistentDataPath(file);
            // With streamingAssetsOnly true the persistent folder is not checked. With false, an
            // existing persistent copy of "lua" wins over the shipped one.
            return !streamingAssetsOnly && File.Exists(persistent) ? persistent : Path.Combine(Application.streamingAssetsPath, file);
        }

        public IEnumerator Initialize()
        {
            AssetBundle manifestBundle = AssetBundle.LoadFromFile(GetAssetFilePath(ManifestBundleName, false));
            if (manifestBundle == null)
            {
                Logger.LogError("AssetBundleManager: no manifest bundle " + ManifestBundleName);
                // manifest stays null on this path, and loads and unloads need it, so they must
                // not run after this.
                yield break;
            }
            manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            // Unload(false) frees the bundle but keeps the manifest object already taken from it.
            manifestBundle.Unload(false);
            foreach (string name in manifest.GetAllAssetBundles())
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(GetAssetFilePath(name, false));
                // A bundle that fails to open maps no assets, so LoadAssetAsync later returns null
                // for its paths.
                foreach (string assetPath in bundle == null ? new string[0] : bundle.GetAllAssetNames())
                {
                    assetsPathMapping[assetPath] = name;
                }
            }
            Debug.Log("AssetBundleManager: manifest " + ManifestBundleName + " loaded, " + manifest.GetAllAssetBundles().Length + " bundles");
        }

        public ResourceWebRequester RequestAssetFileAsync(string file, bool streamingAssetsOnly = true)
        {
            return new ResourceWebRequester(new WWW(new Uri(GetAssetFilePath(file, streamingAssetsOnly)).AbsoluteUri));
        }

        public void SetAssetBundleResident(string assetbundleName, bool resident)
        {
            if (resident)
            {
                assetbundleResident.Add(assetbundleName);
            }
            else
            {
                assetbundleResident.Remove(assetbundleName);
            }
        }

        public AssetBundle GetAssetBundleCache(string assetbundleName)
        {
            AssetBundle bundle;
            assetbundlesCaching.TryGetValue(assetbundleName, out bundle);
            return bundle;
        }

        /// <summary>
        /// The bundle is opened synchronously before the loader exists, so the loader has nothing
        /// left to wait for.
        /// </summary>
        public BaseAssetBundleAsyncLoader LoadAssetBundleAsync(string assetbundleName)
        {
            LoadAssetBundle(assetbundleName);
            return new BaseAssetBundleAsyncLoader(this, assetbundleName);
        }

        /// <summary>
        /// Returns null when Initialize mapped no bundle to the path. When the bundle cannot be
        /// opened, it returns a loader whose asset is null.
        /// </summary>
        public BaseAssetAsyncLoader LoadAssetAsync(string assetPath, Type assetType)
        {
            string assetbundleName;
            if (!assetsPathMapping.TryGetValue(assetPath, out assetbundleName))
            {
                return null;
            }
            AssetBundle bundle = LoadAssetBundle(assetbundleName);
            UnityEngine.Object asset = bundle == null ? null : bundle.LoadAsset(assetPath, assetType);
            return new BaseAssetAsyncLoader(this, assetbundleName, asset);
        }

        /// <summary>
        /// Loads depth first: if A depends on B and B on C, then C opens, then B, then A. Cached
        /// bundles return at once, so a dependency reached twice opens only once. A dependency that
        /// fails is logged and skipped.
        /// </summary>
        private AssetBundle LoadAssetBundle(string assetbundleName)
        {
            foreach (string dependency in manifest.GetAllDependencies(assetbundleName))
            {
                LoadAssetBundle(dependency);
            }
            AssetBundle bundle = GetAssetBundleCache(assetbundleName);
            if (bundle == null)
            {
                bundle = AssetBundle.LoadFromFile(GetAssetFilePath(assetbundleName, false));
                if (bundle == null)
                {
                    Logger.LogError("AssetBundleManager: can not load bundle " + assetbundleName);
                    return null;
                }
                // Only a bundle that opened is cached, so a failed one is tried again on the next
                // call.
                assetbundlesCaching[assetbundleName] = bundle;
                Debug.Log("AssetBundleManager: bundle " + assetbundleName + " loaded");
            }
            return bundle;
        }

        /// <summary>Unloads a bundle that is not resident, with its dependencies.</summary>
        internal void UnloadAssetBundle(string assetbundleName)
        {
            AssetBundle bundle = GetAssetBundleCache(assetbundleName);
            // Returning here also leaves this bundle's dependencies loaded.
            if (bundle == null || assetbundleResident.Contains(assetbundleName))
            {
                return;
            }
            bundle.Unload(false);
            assetbundlesCaching.Remove(assetbundleName);
            // No count of users is kept: dependencies are unloaded too, unless resident, even when
            // another cached bundle still uses them.
            foreach (string dependency in manifest.GetAllDependencies(assetbundleName))
            {
                UnloadAssetBundle(dependency);
            }
        }
    }

    /// <summary>A file of the streaming assets (or its persistent copy) read through WWW.</summary>
    public class ResourceWebRequester : CustomYieldInstruction, IDisposable
    {
        private WWW www;

        public ResourceWebRequester(WWW www)
        {
            this.www = www;
        }

        public override bool keepWaiting
        {
            get { return !www.isDone; }
        }

        public string text
        {
            // Gives null, not empty text, when the read failed, as it does for a missing file.
            get { return string.IsNullOrEmpty(www.error) ? www.text : null; }
        }

        public void Dispose()
        {
            www.Dispose();
        }
    }

    /// <summary>A loaded bundle; disposing it unloads the bundle unless it is resident.</summary>
    public class BaseAssetBundleAsyncLoader : CustomYieldInstruction, IDisposable
    {
        protected readonly AssetBundleManager manager;
        public readonly string assetbundleName;

        public BaseAssetBundleAsyncLoader(AssetBundleManager manager, string assetbundleName)
        {
            this.manager = manager;
            this.assetbundleName = assetbundleName;
        }

        public override bool keepWaiting
        {
            // Always false, because the manager finished loading before it constructed the loader.
            get { return false; }
        }

        public void Dispose()
        {
            manager.UnloadAssetBundle(assetbundleName);
        }
    }

    /// <summary>An asset loaded from its bundle; disposing it unloads the bundle unless it is resident.</summary>
    public class BaseAssetAsyncLoader : BaseAssetBundleAsyncLoader
    {
        public readonly UnityEngine.Object asset;

        public BaseAssetAsyncLoader(AssetBundleManager manager, string assetbundleName, UnityEngine.Object asset) : base(manager, assetbundleName)
        {
            this.asset = asset;
        }
    }
}
