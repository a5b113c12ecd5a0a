/*
 * Loads data tables shipped as encrypted JSON text assets, builds a typed TableBase object for
 * each one and caches it by name for the rest of the session. LoadTable uses a callback: it
 * answers from the cache at once, or asks ResourceManager for the asset, decrypts and parses it,
 * then calls T.Setup. GetLoadedTable reads only the cache, so its callers need the table loaded
 * beforehand. StartLoadTable wraps LoadTable in a coroutine that yields frame by frame until the
 * callback has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using MovementEffects;

public class TableManager : MonoBehaviour {

    private static TableManager m_instance = null;
    public const string TABLE_ENCRYPT_KEY = "Hello, TableCheaters! ;)";

    public delegate void LoadComplete<T>(string tableName, T tableObj) where T : TableBase;

    private Dictionary<string, object> m_dicTableCache = new Dictionary<string, object>();

    public static TableManager instance {
        get {
            if (m_instance == null) {
                // AddComponent runs Awake at once on the new active object, which marks it
                // DontDestroyOnLoad and assigns m_instance.
                m_instance = new GameObject("TableManager").AddComponent<TableManager>();
            }
            return m_instance;
        }
    }

    void Awake() {
        // A second TableManager placed in a scene destroys itself, keeping the first one and its
        // cache.
        if (m_instance != null && m_instance != this) {
            Debug.LogWarning("TableManager has been instantiated.");
            GameObject.Destroy(gameObject);
            return;
        }
        GameObject.DontDestroyOnLoad(gameObject);
        m_instance = this;
        this.gameObject.name = "TableManager";
    }

    public void LoadTable<T>(string tableName, LoadComplete<T> onComplete) where T : TableBase, new() {
        object _tableObj = null;
        // A cached table is returned even when a different T is requested; the as cast then gives
        // null.
        if (m_dicTableCache.TryGetValue(tableName, out _tableObj)) {
            if (onComplete != null) {
                onComplete(tableName, _tableObj as T);
            }
            return;
        }
        // Failures below are not cached, so a later call tries the load again. Nothing marks a
        // load as pending, so two calls for one name made before the first completes can each load
        // it, with the later result replacing the cached object.
        ResourceManager.instance.Load("Table/" + tableName, (UnityEngine.Object asset) => {
            TextAsset textAsset = asset as TextAsset;
            if (textAsset != null) {
                string _rawStr = System.Text.Encoding.UTF8.GetString(textAsset.bytes);
				string text = ObscuredString.EncryptDecrypt(_rawStr, TABLE_ENCRYPT_KEY);
                // The expected shape is an outer map from string keys to string-to-string maps;
                // T.Setup turns that into typed rows.
                Dictionary<string, Dictionary<string, string>> _tableData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(text);
                if (_tableData != null) {
                    T table = new T();
                    table.Setup(_tableData);
                    m_dicTableCache[tableName] = table;
                    if (onComplete != null) {
                        onComplete(tableName, table);
                    }
                } else {
                    Debug.LogError("LoadTable<T>: json parse error");
                    if (onComplete != null) {
                        onComplete(tableName, null);
                    }
                }
            } else {
                Debug.LogError("LoadTable<T>: load error, tableName=" + tableName);
                if (onComplete != null) {
                    onComplete(tableName, null);
                }
            }
        });
    }

    public T GetLoadedTable<T>(string tableName) where T : TableBase, new() {
        object _tableObj = null;
        if (!m_dicTableCache.TryGetValue(tableName, out _tableObj)) {
            Debug.LogError("GetLoadedTable<T>: can't get table in cache, tableName=" + tableName);
        }
        // Gives null both when the name is not cached and when the cached object is not a T.
        return _tableObj as T;
    }

    public IEnumerator<float> StartLoadTable<T>(string tableName) where T : TableBase, new()
    {
        object cachedTableObj = null;
        if (m_dicTableCache.TryGetValue(tableName, out cachedTableObj))
        {
            // Table has been cached
            Debug.LogWarning("StartLoadTable: table has loaded to cache, tableName=" + tableName);
            // Ends at once without waiting, because the cached table can already be used.
            yield break;
        }
        bool isLoadEnd = false;
        // isLoadEnd is set on success and on failure alike, so the loop below ends either way;
        // callers check the cache to learn which happened.
        LoadTable<T>(tableName, (string loadedName, T loadedTable) => {
            if (loadedTable == null) {
                Debug.LogError("StartLoadTable: load table failed, tableName=" + loadedName);
            }
            isLoadEnd = true;
        });
        while (!isLoadEnd)
        {
            yield return Timing.WaitForOneFrame;
        }
    }
}
