/*
 * Serves translated strings for the current language. A persistent single instance picks the
 * language in Awake: the preset value first, then the saved player choice, then the device
 * language. It then loads the localization table through TableManager in a coroutine and marks
 * itself initialized once the table is in place. GetString returns the current language's column
 * for an id, or the id itself while loading or when the id is unknown. SetLanguage saves the
 * choice and broadcasts UpdateLocalizationText so listeners can refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

public class LocalizationManager : MonoBehaviour 
{
    static LocalizationManager m_instance = null;

    private const string PLAYERPREFS_KEY_LANGUAGE = "LocalizationManager.language";

    static public LocalizationManager instance
    {
        get
        {
            if (m_instance == null)
            {
                // AddComponent runs Awake at once on this new active object, which already assigns
                // m_instance and marks it DontDestroyOnLoad before this assignment repeats it.
                m_instance = new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
            }
            return m_instance;
        }
    }

    public Language CurrentLanguage = Language.Default;

    public bool IsInitialized = false;
    private static Dictionary<string, LocalizationData> localizationTable = null;

    void Awake()
    {
        // A second copy, such as one placed in a scene after the instance exists, destroys its own
        // GameObject so only the first survives.
        if(m_instance != null && m_instance != this)
        {
            Debug.LogWarning("LocalizationManager has been instantiated.");
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        m_instance = this;
        this.gameObject.name = "LocalizationManager";
        this.CurrentLanguage = GetSystemDefaultLanguage();

        Timing.RunCoroutine(this.StartLoadTable());
    }

    IEnumerator<float> StartLoadTable()
    {
        yield return Timing.WaitUntilDone(
            Timing.RunCoroutine(
                TableManager.instance.StartLoadTable<LocalizationTable>("localization")));

        // The table field is static and shared by every instance; IsInitialized stays false if the
        // loaded table's dictionary is null.
        localizationTable = TableManager.instance.GetLoadedTable<LocalizationTable>("localization").dicTableData;

        if (localizationTable != null)
        {
            IsInitialized = true;
        }
    }

    public void SetLanguage(Language lang)
    {
        this.CurrentLanguage = lang;
        // The enum is stored as its integer and cast back on the next start, so reordering
        // Language would change what a saved value means.
        PlayerPrefs.SetInt(PLAYERPREFS_KEY_LANGUAGE, (int)this.CurrentLanguage);

        // notify text change
        EventManager.instance.SendEvent(EventManager.EventID.UpdateLocalizationText, new object[]{});
    }

    public string GetString(string id, bool formatted = false)
    {
        if (! IsInitialized)
        {
            Debug.LogWarning("LocalizationManager is not initialized");
            return id;
        }

        LocalizationData data = null;
        if (localizationTable.TryGetValue(id, out data))
        {
            switch (this.CurrentLanguage)
            {
            case Language.Chinese_TW:
                return FormatString(data.chinese_tw, formatted);
            case Language.Chinese_CN:
                return FormatString(data.chinese_cn, formatted);
            case Language.Japanese:
                return FormatString(data.japanese, formatted);
            case Language.English:
            // Language.Default and any language without its own column fall through to English.
            default:
                return FormatString(data.english, formatted);
            }
        }
        else
        {
            return id;
        }
    }

    string FormatString(string str, bool formatted)
    {
        if (formatted)
        {
            // Replaces each backslash followed by n, as stored in the table text, with a real line
            // break, so stored A\nB displays on two lines.
            return str.Replace("\\n", "\n");
        }
        return str;
    }

    Language GetSystemDefaultLanguage()
    {
        // A CurrentLanguage set before Awake, for example in the inspector, wins over both the
        // saved and the system setting.
        if (this.CurrentLanguage != Language.Default)
        {
            Debug.Log("use specified language, currentLanguage=" + this.CurrentLanguage);
            return this.CurrentLanguage;
        }

        if (PlayerPrefs.HasKey(PLAYERPREFS_KEY_LANGUAGE))
        {
            this.CurrentLanguage = (Language)PlayerPrefs.GetInt(PLAYERPREFS_KEY_LANGUAGE);
            Debug.Log("use player setting language, currentLanguage=" + this.CurrentLanguage);
        }
        else
        {
			switch(Application.systemLanguage)
            {
                case SystemLanguage.ChineseTraditional:
                // Plain Chinese maps to the traditional variant.
                case SystemLanguage.Chinese:
                    this.CurrentLanguage = Language.Chinese_TW;
                    break;
                case SystemLanguage.ChineseSimplified:
                    this.CurrentLanguage = Language.Chinese_CN;
                    break;
                case SystemLanguage.Japanese:
                    this.CurrentLanguage = Language.Japanese;
                    break;
                case SystemLanguage.English:
                default:
                    this.CurrentLanguage = Language.English;
                    break;
            }
            Debug.Log("use system language, currentLanguage=" + this.CurrentLanguage);
        }
        return this.CurrentLanguage;
    }
}
