/*
 * Sends analytics events to Firebase Analytics through static helpers, so callers need no
 * instance. The instance property and Awake only keep one persistent host object. Each helper uses
 * a fixed private event name and passes either no parameter or one named parameter.
 */
using Firebase.Analytics;
using UnityEngine;

public class ZalvanoAnalyticsManager : MonoBehaviour
{
	/// <summary>
	/// Event names stay private; the public constants are strings callers pass as parameter names
	/// or values.
	/// </summary>
	private const string ADS_REWARD = "ads_reward";

	public const string ADS_REWARD_VIOLET = "violet";

	public const string ADS_REWARD_SP5X = "sp5x";

	public const string ADS_REWARD_SP1X = "sp1x";

	private const string CLEAR_PROLOGUE = "clear_prologue";

	private const string GET_CHEST = "get_chest";

	private const string GET_CHEST_ITEMID = "item_id";

	private const string SET_PARTNER = "set_partner";

	private const string SET_PARTNER_PARTNERID = "partner_id";

	private const string HOMETOP = "hometop";

	public const string HOMETOP_INDEXSET_ID_CHARA = "chara";

	public const string HOMETOP_INDEXSET_ID_BG = "background";

	private const string SET_SKILL = "set_skill";

	public const string SET_SKILL_ID = "skill_id";

	private const string GOD_REALM = "god_realm";

	public const string GOD_REALM_ENTER = "enter";

	public const string GOD_REALM_CLEAR = "clear";

	private const string REALM = "realm";

	public const string REALM_TRIGGER = "trigger";

	public const string REALM_ENTER = "enter";

	public const string REALM_CLEAR = "clear";

	private const string AREA_COMPLETE = "area_complete";

	public const string AREA_COMPLETE_AREAID = "area_id";

	public const string AREA_COMPLETE_MAPID = "map_id";

	private const string TUTORIAL = "tutorial";

	public const string TUTORIAL_BEGIN = "begin";

	public const string TUTORIAL_COMPLETE = "complete";

	private static ZalvanoAnalyticsManager m_instance = null;

	public static ZalvanoAnalyticsManager instance
	{
		get
		{
			// AddComponent runs Awake at once, which finds no instance yet, marks the object
			// persistent and stores it; the assignment here stores the same component.
			if (m_instance == null)
			{
				m_instance = new GameObject("ZalvanoAnalyticsManager").AddComponent<ZalvanoAnalyticsManager>();
			}
			return m_instance;
		}
	}

	private void Awake()
	{
		// A second copy, such as one placed in a scene after the lazy one was created, is
		// destroyed and the first is kept.
		if (m_instance != null && m_instance != this)
		{
			Debug.LogWarning("ZalvanoAnalyticsManager has been instantiated.");
			Object.Destroy(base.gameObject);
		}
		else
		{
			Object.DontDestroyOnLoad(base.gameObject);
			m_instance = this;
			base.gameObject.name = "ZalvanoAnalyticsManager";
		}
	}

	public void LogTest(string parameterName)
	{
		// Sends a test_event whose parameter is named by the caller and always carries the value
		// 100.
		FirebaseAnalytics.LogEvent("test_event", parameterName, 100L);
	}

	public static void LogAdsReward(string parameterValue)
	{
		// ADS_REWARD_VIOLET is used as the parameter name here, with the caller's string as its
		// value.
		LogEvent(ADS_REWARD, ADS_REWARD_VIOLET, parameterValue);
	}

	public static void LogAdsReward(string parameterName, int parameterValue)
	{
		// Here the caller chooses the parameter name, which is sent with an integer value.
		LogEvent(ADS_REWARD, parameterName, parameterValue);
	}

	public static void LogClearPrologue(string parameterName)
	{
		LogEvent(CLEAR_PROLOGUE);
	}

	public static void LogGetChest(string parameterValue)
	{
		LogEvent(GET_CHEST, GET_CHEST_ITEMID, parameterValue);
	}

	public static void LogLevelup(int parameterValue)
	{
	}

	public static void LogSetPartner(string parameterValue)
	{
	}

	public static void LogHometop(string parameterName, string parameterValue)
	{
	}

	public static void LogSetSkill(string parameterValue)
	{
	}

	public static void LogGodRealm(string parameterName, string parameterValue)
	{
	}

	public static void LogRealm(string parameterName, string parameterValue)
	{
	}

	public static void LogArea(string parameterValue)
	{
	}

	public static void LogMap(string parameterValue)
	{
		// Logs area_complete with the map id parameter; the area id constant belongs to the same
		// event name.
		LogEvent(AREA_COMPLETE, AREA_COMPLETE_MAPID, parameterValue);
	}

	public static void LogTutorial(string parameterName, string parameterValue)
	{
	}

	public static void LogEvent(string name)
	{
		FirebaseAnalytics.LogEvent(name);
	}

	/// <summary>
	/// Each typed overload forwards to the FirebaseAnalytics.LogEvent overload of the same
	/// parameter type, so the value keeps its type in the event.
	/// </summary>
	public static void LogEvent(string name, string parameterName, int parameterValue)
	{
		FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
	}

	public static void LogEvent(string name, string parameterName, long parameterValue)
	{
		FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
	}

	public static void LogEvent(string name, string parameterName, double parameterValue)
	{
		FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
	}

	public static void LogEvent(string name, string parameterName, string parameterValue)
	{
		FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
	}

	/// <summary>
	/// For events with several parameters, each built as a Firebase Parameter.
	/// </summary>
	public static void LogEvent(string name, params Parameter[] parameters)
	{
		FirebaseAnalytics.LogEvent(name, parameters);
	}

	private static void DebugLog(string name, string parameterName, object parameterValue)
	{
		// Writes the event name and parameter as a warning in the Unity console.
		Debug.LogWarningFormat("ZalvanoAnalyticsManager: name={0}, parameterName={1}, parameterValue={2}", name, parameterName, parameterValue);
	}

	private static void DebugLog(string name, params Parameter[] parameters)
	{
		Debug.LogWarningFormat("ZalvanoAnalyticsManager: name={0}, parameters={1}", name, parameters);
	}
}
