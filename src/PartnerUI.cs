/*
 * Lists every visible partner as a PartnerItemUI row, shows the total attack of the player's
 * partners, and tracks progress toward the current partner-collection reward. Setup runs on each
 * enable and after a rank-up: it sums attack, refreshes the reward section and restarts a
 * coroutine that either refreshes the existing rows or rebuilds them, a few per frame. Open
 * registers the rank-up and set-partner handlers and Close removes them, while the object is
 * deactivated only in OnAnimClose. Claiming a reward advances and saves the collection id, then
 * splits the violet reward across the drop-animation objects.
 */
using System.Collections.Generic;
using MovementEffects;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PartnerUI : MonoBehaviour
{
    private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

    private static readonly int HASH_CLOSE = Animator.StringToHash("close");
    private static readonly int HASH_ANIM_COIN_0 = Animator.StringToHash("anim_coin_0");
    private static readonly int HASH_ANIM_COIN_1 = Animator.StringToHash("anim_coin_1");
    private static readonly int HASH_ANIM_COIN_2 = Animator.StringToHash("anim_coin_2");

    public Animator animator;

    public GameObject btnPartnerReward;

    public Transform content;
    public PartnerItemUI partnerItemUI;

    public GameObject imageHighlight;

    public Text textTotalAtk;

    public Text textReward;
    public Text textPartnerProgress;
    public Slider sliderPartnerProgress;



    private PartnerTable partnerTable;
    private PartnerRankupTable partnerRankupTable;

    private CoroutineHandle coroutineLoadItem;

    private List<PartnerItemUI> listPartnerItemUI = new List<PartnerItemUI>();

    public ScrollRect scrollRect;

    /// <summary>
    /// The number of rows built last time. StartLoadItem reuses rows only when this matches the row
    /// count, so setting it to 0 forces a rebuild.
    /// </summary>
    private int partnerVisableCount;

    /// <summary>
    /// Used in i % COUNT_FOR_YIELD == 0, so a frame passes after rows 0, 3, 6 and so on. For
    /// example, 7 rows take 3 yields.
    /// </summary>
    private int COUNT_FOR_YIELD = 3;

    /// <summary>
    /// Set in Awake, so it refers to the last PartnerUI to wake.
    /// </summary>
    public static PartnerUI instance;


    //掉落動畫
    public GameObject[] violetObj;

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        Setup();
    }

    /// <summary>
    /// Tables are cached on first use. The first call also seeds partnerVisableCount, but the empty
    /// row list still forces a build.
    /// </summary>
    public void Setup()
    {
        if (partnerTable == null)
        {
            partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner");
            partnerVisableCount = partnerTable.GetVisablePartnerData().Count;
        }
            
        if (partnerRankupTable == null)
            partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");

        //計算目前Link夥伴的總攻擊力
        float totalAtk = 0f;
        for (int i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; i++)
        {
            ZalvanoPartnerData data = ZalvanoPlayerData.instance.ListPartnerData[i];
            PartnerData partnerData = partnerTable.dicTableData[data.id];

            // Each partner's attack comes from the rank-up table for its rank and star, times its
            // atkmod; the sum is truncated once for display.
            totalAtk += (partnerRankupTable.GetPartnerAtk(data.rank, partnerData.star) * partnerData.atkmod);
        }
        textTotalAtk.text = ((int)totalAtk).ToString();

        SetupPartnerReward();

        // Stops an earlier load so two coroutines don't fill the list at once.
        Timing.KillCoroutines(coroutineLoadItem);
        coroutineLoadItem = Timing.RunCoroutine(StartLoadItem());
    }

    /// <summary>
    /// 設定連Partner的獎勵
    /// </summary>
    private void SetupPartnerReward()
    {
        // The goal counts partners at or above the required rank. For example, a goal of 5 with 3
        // qualifying partners sets the slider to 0.6. A null row means no goal is left, so the
        // claim button is hidden.
        PartnerCollectTable partnerCollectTable = TableManager.instance.GetLoadedTable<PartnerCollectTable>("partner_collect");
        PartnerCollectData currentCollectData = partnerCollectTable.GetPartnerCollectData(ZalvanoPlayerData.instance.CurrentPartnerCollectID);

        if (currentCollectData != null)
        {
            int currentPartnerCollectCount = ZalvanoPlayerData.instance.ListPartnerData.FindAll(x=> x.rank >= currentCollectData.rank).Count;
            textReward.text = currentCollectData.rewardViolet.ToString();
            sliderPartnerProgress.value = (float)currentPartnerCollectCount / currentCollectData.value;
            // The name is a format string: rank 1 goals take value and count, and the others also
            // take the rank.
            switch (currentCollectData.rank)
            {
                case 1:
                    textPartnerProgress.text = string.Format(currentCollectData.name , currentCollectData.value, currentPartnerCollectCount);
                    break;
                default:
                    textPartnerProgress.text = string.Format(currentCollectData.name , currentCollectData.value, currentCollectData.rank, currentPartnerCollectCount);
                    break;
            }

            if (currentPartnerCollectCount >= currentCollectData.value)
            {
                btnPartnerReward.SetActive(true);
                TipManager.instance.ForceUpdatePartnerReward(true); 
            }
            else
            {
                btnPartnerReward.SetActive(false);
                TipManager.instance.ForceUpdatePartnerReward(false); 
                TipManager.instance.CheckPartnerCardState();
            }
        }
        else
        {
            btnPartnerReward.SetActive(false);
            TipManager.instance.ForceUpdatePartnerReward(false); 
            TipManager.instance.CheckPartnerCardState();
        }
    }

    /// <summary>
    /// Reuses existing rows only when their number matches the previous build; otherwise it
    /// destroys them and instantiates fresh ones.
    /// </summary>
    IEnumerator<float> StartLoadItem()
    {
        List<PartnerData> listPartnerData = GetPartnerSortData();

        if (listPartnerItemUI.Count != 0 && listPartnerItemUI.Count == partnerVisableCount)
        {
            //已經存在，只更新數據
            for (int i = 0; i < listPartnerData.Count; i++)
            {
                if (!gameObject.activeSelf)
                    yield break;

                PartnerItemUI item = listPartnerItemUI[i];
                item.gameObject.SetActive(true);
                item.Setup(listPartnerData[i], true);

                if (i % COUNT_FOR_YIELD == 0)
                    yield return Timing.WaitForOneFrame;
            }
        }
        else
        {
            //建立物件
            for (int i = 0; i < listPartnerItemUI.Count; i++)
            {
                Destroy(listPartnerItemUI[i].gameObject);
            }

            listPartnerItemUI.Clear();

            //實作列表項目
            for (int i = 0; i < listPartnerData.Count; i++)
            {
                if (!gameObject.activeSelf)
                {
                    // A build stopped halfway leaves a partial list, so the count is zeroed to
                    // make the next Setup rebuild it.
                    partnerVisableCount = 0;
                    yield break;
                }

                PartnerItemUI item = Instantiate(partnerItemUI);
                // Rows get a two-digit suffix, such as 03 for the fourth row.
                item.name = partnerItemUI.name + i.ToString("00");
                item.transform.SetParent(content, false);
                item.gameObject.SetActive(true);
                item.Setup(listPartnerData[i], true);

                listPartnerItemUI.Add(item);

                if (i % COUNT_FOR_YIELD == 0)
                    yield return Timing.WaitForOneFrame;
            }

            partnerVisableCount = listPartnerData.Count;
        }

        // Reached only when the loop finishes, not after an early break.
        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    /// <summary>
    /// sortOrder is 2 for owned partners, 1 when the player holds at least one of the partner's
    /// card items, and 0 otherwise. The list is sorted by that descending, then by order and star
    /// ascending.
    /// </summary>
    public List<PartnerData> GetPartnerSortData()
    {
        //計算sortOrder排序用
        var list = partnerTable.GetVisablePartnerData();
        for (int i = 0; i < list.Count; i++)
        {
            list[i].sortOrder = ZalvanoPlayerData.instance.GetItemCount(list[i].cardid);

            //是否有這隻Partner
            ZalvanoPartnerData zalvanoPartnerData = ZalvanoPlayerData.instance.ListPartnerData.Find(x => x.id == list[i].cardid);
            var isOwned = zalvanoPartnerData != null ? true : false;
            if (isOwned)
            {
                list[i].sortOrder = 2; //已經擁有Partner, sortOrder第2大
                continue;
            }
            //是否擁有Partner卡
            list[i].sortOrder = ZalvanoPlayerData.instance.GetItemCount(list[i].cardid) >= 1 ? 1 : 0;
        }

        return list.OrderByDescending(x => x.sortOrder).ThenBy(x => x.order).ThenBy(x => x.star).ToList();
    }

    private void OnSetCurrentPartner(params object[] args)
    {
        if (ZalvanoPlayerData.instance.CurrentPartnerID != 0)
            Close();
    }

    //每次更新重新排序
    private void OnPartnerRankup(params object[] args)
    {
        scrollRect.normalizedPosition = new Vector2(0, 1);
        partnerVisableCount = 0;
        Setup();
    }

    /// <summary>
    /// Rechecks the goal before paying out. The collection id is advanced and saved before the
    /// drop, and SetupPartnerReward then shows the next goal.
    /// </summary>
    public void OnClickPartnerReward()
    {
        PartnerCollectTable partnerCollectTable = TableManager.instance.GetLoadedTable<PartnerCollectTable>("partner_collect");
        PartnerCollectData currentCollectData = partnerCollectTable.GetPartnerCollectData(ZalvanoPlayerData.instance.CurrentPartnerCollectID);

        if (currentCollectData != null)
        {
            int currentPartnerCollectCount = ZalvanoPlayerData.instance.ListPartnerData.FindAll(x=> x.rank >= currentCollectData.rank).Count;

            if (currentPartnerCollectCount >= currentCollectData.value)
            {
                SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

                EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true, true);

                ZalvanoPlayerData.instance.CurrentPartnerCollectID++;
                ZalvanoPlayerData.SaveToPlayerPrefs(false);

                DropOutViolet(currentCollectData.rewardViolet);

                SetupPartnerReward();
            }
            else
            {
                Debug.LogFormat("獎勵條件不符, partnerCollectData.id={0}, partnerCollectData.value={1}, currentPartnerCollectCount={2}",
                                                                currentCollectData.id, currentCollectData.value, currentPartnerCollectCount);
            }
        }
        else
        {
            Debug.LogError("找不到PartnerCollectData, CurrentPartnerCollectID=" + ZalvanoPlayerData.instance.CurrentPartnerCollectID);
        }
    }

    /// <summary>
    /// Each drop object starts one of three coin animations at random from its beginning. The
    /// reward is split evenly and the last object also gets the remainder; for example, 100 over 3
    /// objects gives 33, 33 and 34.
    /// </summary>
    private void DropOutViolet(int violetNum)
    {
        var max = violetObj.Length;
        for (int i = 0; i < max; i++)
        {
            var violet = violetObj[i];
            violet.SetActive(true);
            var randomNum = Random.Range(0, 3);
            var anim = violet.GetComponentInChildren<Animator> ();
            anim.enabled = true;

            switch (randomNum)
            {
                case 0:
                    anim.Play(HASH_ANIM_COIN_0, 0, 0f);
                    break;
                case 1:
                    anim.Play(HASH_ANIM_COIN_1, 0, 0f);
                    break;
                case 2:
                    anim.Play(HASH_ANIM_COIN_2, 0, 0f);
                    break;

                default:
                    Debug.LogError("error randomNum=" + randomNum);
                    break;
            }
            var amount = 0L;
            if (i==(max-1))
            {
                amount = ((violetNum / max) + (violetNum % max));
            }else
            {
                amount = (violetNum / max);
            }
            violet.GetComponentInChildren<VioletDropout> ().Setup (amount, null);
        }
    }

    /// <summary>
    /// SetActive runs OnEnable and so Setup before the handlers are registered; Close removes the
    /// same handlers.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);
        EventManager.instance.RegisterEvent(EventManager.EventID.PartnerRankup, OnPartnerRankup);
        EventManager.instance.RegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
    }

    /// <summary>
    /// Handlers are removed as the close animation starts, so rank-up and set-partner events are
    /// ignored from then on.
    /// </summary>
    public void Close()
    {
        if (!gameObject.activeSelf)
            return; //不需要切換

        animator.Play(HASH_CLOSE);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.PartnerRankup, OnPartnerRankup);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
    }

    public void OnAnimClose()
    {
        gameObject.SetActive(false);
    }
}
