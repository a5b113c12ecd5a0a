// Replacement for Unity's AssetBundleManager sample (namespace AssetBundles): loads asset `bundle/asset` as the file <base URL folder>/<bundle>/<asset>.* (text), no real asset bundles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Runs under Unity's StartCoroutine (IEnumerator) and under MEC's Timing.RunCoroutine
    /// (IEnumerator of float). Its work is done on the first step.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator<float>
    {
        private bool m_started;

        public float Current
        {
            get { return float.NegativeInfinity; }
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        /// <summary>
        /// The sample's operation stays pending over frames until its download is done. Here the
        /// whole load runs inside the first MoveNext, which returns false, so a coroutine waiting
        /// on it ends at once.
        /// </summary>
        public bool MoveNext()
        {
            if (!m_started)
            {
                m_started = true;
                Execute();
            }
            return false;
        }

        public void Reset()
        {
        }

        public void Dispose()
        {
        }

        protected abstract void Execute();
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        public string m_DownloadingError;
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected Type m_Type;
        private UnityEngine.Object m_Asset;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override T GetAsset<T>()
        {
            return m_Asset as T;
        }

        protected override void Execute()
        {
            m_Asset = AssetBundleManager.LoadAsset(m_AssetBundleName, m_AssetName, m_Type, out m_DownloadingError);
        }
    }

    /// <summary>
    /// The replacement has no manifest bundle: this checks that the base URL names a folder.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation() : base(null, null, typeof(UnityEngine.Object))
        {
        }

        protected override void Execute()
        {
            string folder = AssetBundleManager.BaseFolder;
            if (folder == null || !Directory.Exists(folder))
            {
                m_DownloadingError = "No asset bundle folder at " + AssetBundleManager.BaseDownloadingURL;
            }
        }
    }

    public class AssetBundleManager : MonoBehaviour
    {
        private static readonly Dictionary<string, Dictionary<string, UnityEngine.Object>> m_loadedBundles = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();

        public static string BaseDownloadingURL { get; set; }

        internal static string BaseFolder
        {
            get
            {
                string url = BaseDownloadingURL;
                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri(url).LocalPath;
                }
                return url.Contains("://") ? null : url;
            }
        }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            if (!absolutePath.EndsWith("/"))
            {
                absolutePath += "/";
            }
            BaseDownloadingURL = absolutePath;
        }

        public static AssetBundleLoadManifestOperation Initialize()
        {
            m_loadedBundles.Clear();
            return new AssetBundleLoadManifestOperation();
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            return new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
        }

        public static void UnloadAssetBundle(string assetBundleName)
        {
            // The sample counts references and unloads a bundle only when the count reaches zero.
            // Here one call drops every cached asset of the bundle, and the next load reads its
            // files again.
            m_loadedBundles.Remove(assetBundleName);
        }

        internal static UnityEngine.Object LoadAsset(string bundleName, string assetName, Type type, out string error)
        {
            error = null;
            Dictionary<string, UnityEngine.Object> bundle;
            if (!m_loadedBundles.TryGetValue(bundleName, out bundle))
            {
                string bundleFolder = BaseFolder == null ? null : Path.Combine(BaseFolder, bundleName);
                if (bundleFolder == null || !Directory.Exists(bundleFolder))
                {
                    error = "There is no asset bundle " + bundleName + " at " + BaseDownloadingURL;
                    return null;
                }
                bundle = new Dictionary<string, UnityEngine.Object>();
                m_loadedBundles.Add(bundleName, bundle);
            }
            UnityEngine.Object asset;
            if (!bundle.TryGetValue(assetName, out asset))
            {
                string folder = Path.Combine(BaseFolder, bundleName);
                foreach (string file in Directory.GetFiles(folder, assetName + ".*"))
                {
                    if (string.Equals(Path.GetFileNameWithoutExtension(file), assetName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Every file, whatever its extension, becomes a TextAsset of its bytes.
                        // Asking for a prefab or texture therefore fails the type check below,
                        // where a real bundle would return that asset.
                        asset = new TextAsset(File.ReadAllBytes(file));
                        break;
                    }
                }
                bundle[assetName] = asset;
            }
            if (asset == null || !type.IsInstanceOfType(asset))
            {
                error = "There is no asset with name " + assetName + " in " + bundleName;
                return null;
            }
            return asset;
        }
    }
}
