/*
 * Builds the scrollable list of god realm banners for the selected tab and handles entry into a
 * realm. OnClickTagBtn restyles the tab buttons, stores the tab and calls Setup. Setup runs a
 * coroutine that destroys the previous banners, reads that tab's realms from GodRealmTable, and
 * checks each one against the player's clear bitmasks to decide whether it is locked. Every banner
 * receives OnClickBannerCb, which GodRealmUI later invokes to spend BP, reschedule BP recovery,
 * record the selected realm and area in player data, and switch to the Battle scene.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FieldOfGodUI : ZalvanoUIBase
{
    /// <summary>
    /// Signature shared by the banners and the realm detail window; OnClickBannerCb subtracts
    /// costBp from the player's BP.
    /// </summary>
    public delegate void OnClickBannerCallback(int godRealmId, int areaId, int costBp);

    const string L10N_UI_MAIN_STORY_TEXT_UNLOCK = "UI_MAIN_STORY_TEXT_UNLOCK";
    const string L10N_UI_FIELD_OF_GOD_TAG_BOSS = "UI_FIELD_OF_GOD_TAG_BOSS";
    const string L10N_UI_FIELD_OF_GOD_TAG_FAIRY = "UI_FIELD_OF_GOD_TAG_FAIRY";
    const string L10N_UI_MAIN_STORY_LOCK_MSG = "UI_MAIN_STORY_LOCK_MSG";
    const string L10N_UI_MAIN_STORY_TEXT_NORMAL = "UI_MAIN_STORY_TEXT_NORMAL";

    /// <summary>
    /// Which tab's realms are listed; only OnClickTagBtn sets it, and the next StartSetMapUI run
    /// reads it.
    /// </summary>
    private GodRealmTab godRealmTab;
    /// <summary>
    /// Banners created by the last build; every rebuild destroys and clears them first, so
    /// switching tabs never stacks two lists.
    /// </summary>
    private List<FieldOfGodUiUnit> units = new List<FieldOfGodUiUnit>();

    /// <summary>
    /// Template banner cloned for every row; each clone is activated, parented under content and
    /// named with a two-digit index.
    /// </summary>
    public FieldOfGodUiUnit unit;
    public Transform content;
    public GameObject[] tags_active;
    public Text[] tags_name;

    /// <summary>
    /// Outline sprites indexed by difficulty group: 0 for easy and normal, 1 for hard, 2 for
    /// nightmare and fairyqueen.
    /// </summary>
    public Sprite[] img_tagOutline = new Sprite[3];
    public Sprite[] img_bannerOutline = new Sprite[3];
    public Sprite img_tagOutlineLock;
    public Sprite img_bannerOutlineLock;

    private const int fontSize_big = 32;
    private const int fontSize_small = 30;
    private Color fontColor_big = new Color(8f / 255, 16f / 255, 94f / 255);
    private Color fontColor_small = new Color(8f / 255, 36f / 255, 96f / 255);


    public void Setup()
    {
        Timing.RunCoroutine(StartSetMapUI());
    }

    IEnumerator<float> StartSetMapUI()
    {
        int idx = 0;
        if (units.Count > 0)
        {
            for (idx = 0; idx < units.Count; ++idx)
            {
                Destroy(units[idx].gameObject);
            }
            units.Clear();
        }

        GodRealmTable godRealmTable = TableManager.instance.GetLoadedTable<GodRealmTable>(GodRealmTable.TABLE_NAME);
        List<GodRealmData> tempGodRealmDataList = godRealmTable.GetGodRealmDataList(godRealmTab);

        // Both values are bitmasks where bit n is set once realm or map id n has been cleared, so
        // the checks below each test a single bit.
        long currGodRealmClearId = ZalvanoPlayerData.instance.ClearGodRealm;
        long currMapClearId = ZalvanoPlayerData.instance.ClearMap;

        for (idx = 0; idx < tempGodRealmDataList.Count; ++idx)
        {
            FieldOfGodUiUnit newUnit = Instantiate(unit);
            newUnit.gameObject.SetActive(true);
            newUnit.transform.SetParent(content, false);
            newUnit.name = unit.name + idx.ToString("00");
            units.Add(newUnit);

            GodRealmData data = tempGodRealmDataList[idx];

            bool isLock = true;
            string reqGodRealmBossName = string.Empty;
            switch (data.reqType)
            {
                case GodRealmTable.ReqType.godRealmId:
                    long godRealmBit = 1;
                    // Example: reqId 3 gives bit 8; with ClearGodRealm 11 (binary 1011), 11 & 8
                    // equals 8, so the realm is unlocked.
                    godRealmBit = godRealmBit << data.reqId;
                    // A reqId of -1 means the realm has no prerequisite, so it is open whatever
                    // the mask holds.
                    if (data.reqId == -1)
                    {
                        isLock = false;
                    }
                    else if ((currGodRealmClearId & godRealmBit) == godRealmBit)
                    {
                        isLock = false;
                    }
                    else
                    {
                        // The lock caption names the required realm, so reqId must exist in the
                        // table or this lookup throws.
                        GodRealmData reqData = godRealmTable.GetRequestData(data.reqId);
                        reqGodRealmBossName = string.Format(LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_UNLOCK, true), reqData.name);
                    }
                    break;
                case GodRealmTable.ReqType.mapId:
                    long stageBit = 1;
                    stageBit = stageBit << data.reqId;
                    if (data.reqId == -1)
                    {
                        isLock = false;
                    }
                    else if ((currMapClearId & stageBit) == stageBit)
                    {
                        isLock = false;
                    }
                    else
                    {
                        // Map prerequisites name no boss; the caption is the fixed lock message
                        // filled with the normal-difficulty text.
                        reqGodRealmBossName = string.Format(LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_LOCK_MSG, true), LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_NORMAL));
                    }
                    break;
                // Any other requirement type leaves isLock true and the caption empty.
                default:
                    break;
            }

            if (isLock)
            {
                // Locked banners use the single locked outline sprites regardless of difficulty.
                newUnit.Setup(true, img_bannerOutlineLock, img_tagOutlineLock, data, reqGodRealmBossName, new OnClickBannerCallback(OnClickBannerCb));
            }
            else
            {
                int outlineIdx = 0;
                switch (data.difficulty)
                {
                    case GodRealmTable.Difficulty.easy:
                    case GodRealmTable.Difficulty.normal:
                        outlineIdx = 0;
                        break;
                    case GodRealmTable.Difficulty.hard:
                        outlineIdx = 1;
                        break;
                    case GodRealmTable.Difficulty.nightmare:
                    case GodRealmTable.Difficulty.fairyqueen:
                        outlineIdx = 2;
                        break;
                }
                newUnit.Setup(isLock, img_bannerOutline[outlineIdx], img_tagOutline[outlineIdx], data, reqGodRealmBossName, new OnClickBannerCallback(OnClickBannerCb));
            }
        }
        // The tutorial flag is raised one frame after all banners have been created and given
        // their data.
        yield return Timing.WaitForOneFrame;
        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    public void OnClickTagBtn(int p_tag)
    {
        int idx = 0;
        // Tag buttons and their labels share indices; the chosen one is enlarged and gets the big
        // outline colour, and the rest are reset.
        for (idx = 0; idx < tags_active.Length; ++idx)
        {
            bool active = (p_tag == idx);
            tags_active[idx].SetActive(active);
            tags_name[idx].fontSize = active ? fontSize_big : fontSize_small;
            tags_name[idx].GetComponent<Outline>().effectColor = active ? fontColor_big : fontColor_small;
        }
        // The tag index is cast straight to GodRealmTab, so the button order must match the enum's
        // values.
        godRealmTab = (GodRealmTab)p_tag;

        Setup();
    }

    public void OnClickBannerCb(int godRealmId, int areaId, int costBp)
    {
        // BP is lowered first, so subBP counts the points missing after this entry.
        ZalvanoPlayerData.instance.BP -= costBp;
        int subBP = ZalvanoPlayerData.instance.BP_MAX - ZalvanoPlayerData.instance.BP;
        // If the recovery time has already passed, no refill is running and the full wait is one
        // interval per missing point. For example, BP_MAX 10, BP 7 and an interval of 300 give 900
        // seconds.
        if (ZalvanoPlayerData.GetUnixTimeNow > ZalvanoPlayerData.instance.BpRecoverTime)
        {
            ZalvanoPlayerData.instance.BpRecoverTime =
                ZalvanoPlayerData.ToUnixTime(System.DateTime.UtcNow.AddSeconds(subBP * ZalvanoDefineScriptableObject.instance.bpRecoverTime));
        }
        else
        {
            // If recovery is in progress, refillLeft keeps the time left on the point that is currently
            // refilling. That partial point replaces one full interval, e.g. (3-1)*300 + 120 = 720
            // s.
            long refillLeft = ZalvanoPlayerData.instance.BpRecoverTime - ZalvanoPlayerData.GetUnixTimeNow;
            refillLeft %= ZalvanoDefineScriptableObject.instance.bpRecoverTime;

            ZalvanoPlayerData.instance.BpRecoverTime =
                ZalvanoPlayerData.ToUnixTime(System.DateTime.UtcNow.AddSeconds((subBP - 1) * ZalvanoDefineScriptableObject.instance.bpRecoverTime + refillLeft));
        }

        if (ZalvanoPlayerData.instance.BP < 0)
        {
            Debug.LogWarning("BP Not Enough!");
            ZalvanoPlayerData.instance.BP = ZalvanoPlayerData.instance.BP_MAX;
        }

        // LastAreaID is saved only when neither a realm nor a god realm is selected, so entering
        // again from inside a realm keeps the area saved the first time.
        if (ZalvanoPlayerData.instance.SelectRealmIdx == -1 && ZalvanoPlayerData.instance.SelectGodRealmIdx == -1 )
        {
            ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
        }

        ZalvanoPlayerData.instance.CurrentAreaID = areaId;
        // SelectRealmIdx is reset to -1, so afterwards only the god realm selection is set.
        ZalvanoPlayerData.instance.SelectRealmIdx = -1;
        ZalvanoPlayerData.instance.SelectGodRealmIdx = godRealmId;

        ZalvanoAnalyticsManager.LogGodRealm("enter", godRealmId.ToString());

        TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.GOD_REALM);

        Timing.RunCoroutine(StartChangeScene());
    }

    private IEnumerator<float> StartChangeScene()
    {
        // Waits until the loading UI coroutine completes before requesting the Battle scene, and
        // closes this window only after that request.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SceneManager.instance.StartOpenLoadingUI()));
        SceneManager.instance.ChangeScene("Battle");

        OnClickCloseBtn();
    }

    public override void OnClickCloseBtn()
    {
        base.OnClickCloseBtn();
    }

}
