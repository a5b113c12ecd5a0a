/*
 * Holds game tuning values in a ScriptableObject asset kept under Resources and read through the
 * lazily loaded instance property. Field initializers are only defaults: Unity's serialization
 * replaces each public or SerializeField field with the value stored in the asset. Other code
 * reads these values directly, such as bagSpaceMAX in IsNeedAddBagSpace and bpMax in UpdateBpMax
 * in the player data.
 */
using UnityEngine; 

public class ZalvanoDefineScriptableObject : ScriptableObject {

	private static ZalvanoDefineScriptableObject m_instance;

	/// <summary>
	/// Loaded lazily from a Resources asset named "ZalvanoDefineScriptableObject". The result is null
	/// if that asset is absent.
	/// </summary>
	public static ZalvanoDefineScriptableObject instance {
		get {
			if (m_instance == null) {
				// While the result is null, Resources.Load runs again on every access, so a
				// missing asset costs a lookup each time.
				m_instance = Resources.Load<ZalvanoDefineScriptableObject>("ZalvanoDefineScriptableObject");
			}
			return m_instance;
		}
	}

	[SerializeField]
	private bool m_battleSceneDebugMode;
	public bool BattleSceneDebugMode {
		get { return false; }
	}

	[SerializeField]
	private bool m_battleSceneDebugMode2;
	public bool BattleSceneDebugMode2 {
		get { return false; }
	}

	[SerializeField]
	private bool m_dialogManagerDebugMode;
	public bool DialogManagerDebugMode {
		get { return false; }
	}

	[SerializeField]
	private bool m_dialogIgnoreMode;
	public bool DialogIgnoreMode {
		get { return false; }
	}

	[SerializeField]
	private bool m_battleEffectDebugMode;
	public bool BattleEffectDebugMode {
		get { return false; }
	}

	[SerializeField]
	private bool m_enableDebugMoonMoon;
	public bool EnableDebugMoonMoon {
		get { return false; }
	}

	[SerializeField]
	private bool m_realmDebugReachAmount;
	public bool RealmDebugReachAmount {
		get { return false; }
	}

	[SerializeField]
	private bool m_ignoreTutorial;
	public bool IgnoreTutorial {
		get { return false; }
	}

	public float battleCharacterAtkTime = 0.06f;
	public Vector3 battleShakeCameraParamLow = new Vector3(2f, 1f, 0.05f);
	public Vector3 battleShakeCameraParamMedium = new Vector3(20f, 10f, 0.1f);
	public Vector3 battleShakeCameraParamHigh = new Vector3(40f, 10f, 0.1f);

	public Vector2 fairyRandomHideTime = new Vector2(180f, 360f);
	public Vector2 fairyRandomAppearTime = new Vector2(10f, 30f);
	public int fairyAtkMultiplier = 100;
	public int fairyDropSpMultiplier = 10;
	public int fairyDropSpNum = 20;

	public Vector2 damageRandomRange = new Vector2(0.9f, 1.1f);
	public int battleAtkTp = 1;
	public int battleCriTp = 2;
	public int battleSkillTp = 4;

	public int continueCost = 50;
	public int gachaCost = 200;
	/// <summary>
	/// Unity does not serialize readonly fields, so this stays 20 whatever the asset holds.
	/// </summary>
	public readonly int chestCountProtect = 20;
	public int spSoundCounterMod = 2;
	/// <summary>
	/// UpdateBpMax copies this into the player's BP_MAX, whose own default is 5.
	/// </summary>
	public int bpMax = 10;
	public int bpRecoverTime = 3600;

	public Vector2 bpRecovberCost = new Vector2(1f, 100f);
	public Vector2 bagSpaceCost = new Vector2(5f, 50f);
	/// <summary>
	/// Upper limit checked against bagSpace in IsNeedAddBagSpace: at or above it, no more space is
	/// requested.
	/// </summary>
	public int bagSpaceMAX = 200;
	public Vector2 AdsRewardTime = new Vector2(300f, 900f);

	public int Tutiroal_Attack_AreaID = 1;
	public int Tutiroal_Realm_AreaID = 15;
	public int Tutiroal_FreeMoonMoon_AreaID = 45;
	public int Tutiroal_FreeGhara_AreaID = 56;

	public float QuestClearPauseTime = 1.2f;
}
