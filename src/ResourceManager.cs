/*
 * Loads assets from Resources or from asset bundles, chosen by the serialized m_resourceLoadType,
 * and hands each one to a callback. Load is the entry point: a cache hit calls back at once, and a
 * miss starts a MEC coroutine that loads the asset, caches it and then calls back. LoadGameObject
 * builds on Load by cloning the asset and fetching a component, while StartLoad wraps Load so a
 * coroutine can wait on it. In the two bundle modes, Start must finish initializing
 * AssetBundleManager; it raises IsAssetBundleManagerInitialized when done. UnloadCache and
 * ClearDicLoadedResourceCache remove cache entries and, in bundle modes, unload the bundles behind
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using MovementEffects;
using UnityEngine;

public class ResourceManager : MonoBehaviour {
    private static ResourceManager m_instance = null;

    [SerializeField]
    private ResourceLoadType m_resourceLoadType;
    /// <summary>
    /// In RemoteAssetbundle mode this stays false when the manifest download reports an error.
    /// LocalAssetbundle mode sets it after initialization whether or not an error occurred.
    /// </summary>
    public bool IsAssetBundleManagerInitialized;
    // 已經讀取過的物件，使用快取機制
    private Dictionary<string, UnityEngine.Object> dicLoadedResourceCache = new Dictionary<string, UnityEngine.Object>();
    [SerializeField]
    private string m_assetbundleURL = "http://localhost/AssetBundles/";

    /// <summary>
    /// Use lazy instantiation
    /// </summary>
    public static ResourceManager instance {
        get {
            if (m_instance == null) {
                // AddComponent runs Awake immediately, and Awake also assigns m_instance and marks
                // the object to survive scene loads.
                m_instance = new GameObject("ResourceManager").AddComponent<ResourceManager>();
            }
            return m_instance;
        }
    }

    private void Awake() {
        // A second ResourceManager, for example one placed in a later scene, destroys its own
        // GameObject so the first stays the only instance.
        if (m_instance != null && m_instance != this) {
            Debug.LogWarning("ResourceManager has been instantiated.");
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        m_instance = this;
        this.gameObject.name = "ResourceManager";
    }

    private System.Collections.IEnumerator Start() {
        if (m_resourceLoadType == ResourceLoadType.LocalAssetbundle) {
            AssetBundleManager.SetSourceAssetBundleURL(Application.streamingAssetsPath + "/AssetBundles/");
            Debug.Log("AssetBundleManager.BaseDownloadingURL=" + AssetBundleManager.BaseDownloadingURL);
            var request = AssetBundleManager.Initialize();
            // A null request means there is nothing to wait for, so initialization counts as
            // finished straight away.
            if (request != null) yield return StartCoroutine(request);
            IsAssetBundleManagerInitialized = true;
        } else if (m_resourceLoadType == ResourceLoadType.RemoteAssetbundle) {
            AssetBundleManager.SetSourceAssetBundleURL(m_assetbundleURL);
            Debug.Log("AssetBundleManager.BaseDownloadingURL=" + AssetBundleManager.BaseDownloadingURL);
            var request = AssetBundleManager.Initialize();
            if (request != null) yield return StartCoroutine(request);
            // Initialize returns no request when there is nothing to download (simulation mode).
            if (request == null || request.m_DownloadingError == null)
                IsAssetBundleManagerInitialized = true;
        } else {
            IsAssetBundleManagerInitialized = true;
        }
    }

    public void LoadGameObject<T>(string bundlePrefabName, LoadComplete<T> onComplete, GameObject checkGameObject = null) where T : Component {
        if (string.IsNullOrEmpty(bundlePrefabName)) {
            Debug.LogError("LoadGameObject<T>: bundlePrefabName is null or empty");
            return;
        }

        // Load always receives this lambda as its callback, so every check on the caller's own
        // callback happens here after the asset arrives.
        Load(bundlePrefabName, (asset) => {
            // When the caller's object is inactive by the time loading ends, the cached asset is
            // dropped and onComplete is never called.
            if (checkGameObject != null && !checkGameObject.activeInHierarchy) {
                Debug.LogError("LoadGameObject: checkGameObject is disabled");
                UnloadCache(bundlePrefabName);
                return;
            }

            if (onComplete.Target.IsNullOrDestroyed()) {
                Debug.LogError("Target delegate object has been destroyed; bundlePrefabName=" + bundlePrefabName);
                UnloadCache(bundlePrefabName);
                return;
            }

            if (asset == null) {
                Debug.LogError("Can't load asset from assetbundle, bundlePrefabName=" + bundlePrefabName);
                // A failed load still calls back, with null, so the caller must handle a null
                // argument.
                onComplete(null);
            } else {
                GameObject clone = UnityEngine.Object.Instantiate(asset) as GameObject;
                if (clone == null) {
                    Debug.LogError("Can't instantiate object, bundlePrefabName=" + bundlePrefabName);
                    onComplete(null);
                    return;
                }

                T script = clone.GetComponent<T>();
                if (script == null) {
                    Debug.LogError("Unable to get component on gameobject, bundlePrefabName=" + bundlePrefabName);
                    // The clone is destroyed when it lacks T, so it does not stay in the scene
                    // unreferenced.
                    Destroy(clone);
                    onComplete(null);
                } else {
                    onComplete(script);
                }
            }
        });
    }

    public void Load(string bundlePrefabName, LoadComplete<UnityEngine.Object> onComplete) {
        if (string.IsNullOrEmpty(bundlePrefabName)) {
            Debug.LogError("Load: bundlePrefabName is null or empty");
            return;
        }
        // Load from resources
        if (m_resourceLoadType == ResourceLoadType.LocalResources) {
            string key = "AssetBundles/" + bundlePrefabName;
            UnityEngine.Object loadedObj;
            if (dicLoadedResourceCache.TryGetValue(key, out loadedObj)) {
                // A cache hit calls back synchronously, inside this call, while a miss calls back
                // on a later frame.
                if (onComplete != null && !onComplete.Target.IsNullOrDestroyed())
                    onComplete(loadedObj);
            } else {
                // Two requests for the same uncached key both start a coroutine. The second one to
                // finish gets its own asset, but AddLoadedResourceCache keeps the first entry.
                Timing.RunCoroutine(StartLoadFromLocalResources(key, onComplete));
            }
        }
        // Load from AssetBundle
        else if (m_resourceLoadType == ResourceLoadType.LocalAssetbundle || m_resourceLoadType == ResourceLoadType.RemoteAssetbundle) {
            // Lowercasing makes "Weapon/Sword" and "weapon/sword" share one cache entry.
            // UnloadCache lowercases the same way so that its keys match.
            bundlePrefabName = bundlePrefabName.ToLower();
            UnityEngine.Object loadedObj;
            if (dicLoadedResourceCache.TryGetValue(bundlePrefabName, out loadedObj)) {
                if (onComplete != null && !onComplete.Target.IsNullOrDestroyed())
                    onComplete(loadedObj);
            } else {
                Timing.RunCoroutine(StartLoadAssetBundleObject(bundlePrefabName, onComplete));
            }
        }
    }

    /// <summary>
    /// Polls once per frame until Load's callback sets isLoadEnd, so a coroutine can yield on this
    /// and continue only after the asset has been delivered.
    /// </summary>
    public IEnumerator<float> StartLoad(string bundlePrefabName, LoadComplete<UnityEngine.Object> onComplete = null) {
        bool isLoadEnd = false;
        Load(bundlePrefabName, (asset) => {
            if (onComplete != null)
                onComplete(asset);
            isLoadEnd = true;
        });

        while (!isLoadEnd) {
            yield return Timing.WaitForOneFrame;
        }
    }

    /// <summary>
    /// Passing false for unloadAssetbundle removes only the cache entry and leaves the bundle
    /// loaded.
    /// </summary>
    public void UnloadCache(string bundlePrefabName, bool unloadAssetbundle = true) {
        if (string.IsNullOrEmpty(bundlePrefabName)) {
            Debug.LogWarning("UnloadCache: bundlePrefabName is null or empty");
            return;
        }
        // Load from resources
        if (m_resourceLoadType == ResourceLoadType.LocalResources) {
            if (dicLoadedResourceCache.Remove("AssetBundles/" + bundlePrefabName)) {
                Debug.Log("UnloadCache: bundlePrefabName=" + bundlePrefabName);
                Resources.UnloadUnusedAssets();
            } else {
                Debug.LogWarning("UnloadCache: can't find key=" + bundlePrefabName);
            }
        }
        // Load from AssetBundle
        else if (m_resourceLoadType == ResourceLoadType.LocalAssetbundle || m_resourceLoadType == ResourceLoadType.RemoteAssetbundle) {
            bundlePrefabName = bundlePrefabName.ToLower();
            if (dicLoadedResourceCache.Remove(bundlePrefabName)) {
                if (unloadAssetbundle) {
                    // The bundle name is the text before the first '/'. For example
                    // "weaponicon/sword" unloads bundle "weaponicon".
                    string[] bundleAndAsset = bundlePrefabName.Split('/');
                    string bundleName = bundleAndAsset[0];
                    AssetBundleManager.UnloadAssetBundle(bundleName);
                }
                Resources.UnloadUnusedAssets();
            } else {
                Debug.LogWarning("UnloadCache: can't find key=" + bundlePrefabName);
            }
        }
    }

    public void ClearDicLoadedResourceCache() {
        // Load from resources
        if (m_resourceLoadType == ResourceLoadType.LocalResources) {
            dicLoadedResourceCache.Clear();

            Resources.UnloadUnusedAssets();
        }
        // Load from AssetBundle
        else if (m_resourceLoadType == ResourceLoadType.LocalAssetbundle || m_resourceLoadType == ResourceLoadType.RemoteAssetbundle) {
            // Each cached entry triggers an unload of its bundle, so a bundle with several cached
            // assets is unloaded once per entry.
            foreach (KeyValuePair<string, UnityEngine.Object> kvp in dicLoadedResourceCache) {
                string[] bundleAndAsset = kvp.Key.Split('/');
                string bundleName = bundleAndAsset[0];
                AssetBundleManager.UnloadAssetBundle(bundleName);
            }

            dicLoadedResourceCache.Clear();

            Resources.UnloadUnusedAssets();
        }
    }

    private IEnumerator<float> StartLoadFromLocalResources(string prefabName, LoadComplete<UnityEngine.Object> onComplete) {
        ResourceRequest resourceRequest = Resources.LoadAsync(prefabName);

        while (!resourceRequest.isDone) {
            yield return Timing.WaitForOneFrame;
        }

        // The asset is cached only when the callback's target is still alive. Otherwise the next
        // Load for this key loads it again.
        if (onComplete != null && !onComplete.Target.IsNullOrDestroyed()) {
            UnityEngine.Object asset = resourceRequest.asset;
            AddLoadedResourceCache(prefabName, asset);
            onComplete(asset);
        } else {
            Debug.LogError("StartLoadFromLocalResources: onComplete.Target is null");
        }
    }

    private IEnumerator<float> StartLoadAssetBundleObject(string bundlePrefabName, LoadComplete<UnityEngine.Object> onComplete) {
        // The key must contain '/', or reading index 1 throws. Only the first two parts are used,
        // so "a/b/c" loads asset "b" from bundle "a".
        string[] bundleAndAsset = bundlePrefabName.Split('/');
        string bundleName = bundleAndAsset[0];
        string prefabName = bundleAndAsset[1];

        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleName, prefabName, typeof(UnityEngine.Object));
        // With no operation, the callback receives null and nothing is cached.
        if (request == null) {
            if (onComplete != null && !onComplete.Target.IsNullOrDestroyed()) onComplete(null);
            yield break;
        }

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(request));

        if (onComplete != null && !onComplete.Target.IsNullOrDestroyed()) {
            UnityEngine.Object asset = request.GetAsset<UnityEngine.Object>();
            AddLoadedResourceCache(bundlePrefabName, asset);
            onComplete(asset);
        } else {
            Debug.LogError("StartLoadAssetBundleObject: onComplete.Target is null");
        }
    }

    /// <summary>
    /// On a duplicate key the existing entry wins and the new asset is only logged, not stored.
    /// </summary>
    private void AddLoadedResourceCache(string bundlePrefabName, UnityEngine.Object asset) {
        if (!dicLoadedResourceCache.ContainsKey(bundlePrefabName)) {
            dicLoadedResourceCache.Add(bundlePrefabName, asset);
        } else {
            Debug.LogWarning("AddLoadedResourceCache: key不可重複 bundlePrefabName=" + bundlePrefabName);
        }
    }

    public delegate void LoadCallback(string bundleName, float progress, bool isDone);
    /// <summary>
    /// Callbacks of this type are skipped whenever their Target is null or destroyed, so a callback
    /// bound to a destroyed object never runs.
    /// </summary>
    public delegate void LoadComplete<T>(T obj) where T : UnityEngine.Object;

    public enum ResourceLoadType {
        LocalResources,
        LocalAssetbundle,
        RemoteAssetbundle,
    }
}
