/*
 * Shows the current character's equipped weapon set, one EquipItemUI per slot, with a total attack
 * figure and an element icon taken from the first slot. It also lets the player switch sets with
 * set buttons, arrows or a drag of scrollBg. Enabling the object subscribes to weapon and SP
 * events and runs SetupEquipData, which loads the weapon tables once and rebuilds every slot.
 * Change, enhance and evolve events run it again. A set switch slides scrollBg by 740 units.
 * OnStartSetEquip then wraps the set index into 0..4, stores it through UpdateSetState (which
 * rebuilds the slots) and recenters the background. isPlay is raised when a slide starts and
 * cleared by OnStartSetEquip, so input during a slide is dropped.
 */
#pragma warning disable 0649

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;


public class EquipUI : MonoBehaviour
{
    private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

    private static readonly int HASH_CLOSE = Animator.StringToHash("close");
    public Animator animator;

    public Button[] listButtonSet;
    public Text textTotalAtk;

    public Transform imageElement;
    /// <summary>
    /// Cached once loaded; the null checks in SetupEquipData keep later rebuilds from reloading the
    /// table while this component lives.
    /// </summary>
    private Dictionary<int, WeaponData> weaponTable;
    private Dictionary<int, WeaponStatData> weaponStatTable;

    public List<EquipItemUI> listEquipItemUI = new List<EquipItemUI>();

    private GameObject tmpElementIcon = null;
    public RectTransform scrollBg = null;

    public RectTransform rectArrowL = null;
    public RectTransform rectArrowR = null;
    public ScrollRect scrollRect;

    public GameObject scrollItemInfo; //스크롤 좌 우 상황시 맨 최상단 윈도우의 정보를 숨긴다.

    /// <summary>
    /// Thresholds on scrollBg's world x used by OnScrollChange: at 0.08 or more it slides to the
    /// previous set, at -0.08 or less to the next.
    /// </summary>
    private float moveValueMax = 0.08f;
    private float moveValueMin = -0.08f;

    /// <summary>
    /// True from the start of a slide until OnStartSetEquip resets the background, so overlapping
    /// taps, arrows or drags cannot start a second slide.
    /// </summary>
    private bool isPlay = false;

    private void OnEnable()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.ChangeWeapon, OnEventChangeWeapon);
        EventManager.instance.RegisterEvent(EventManager.EventID.EnhanceWeapon, OnEnhanceWeapon);
        EventManager.instance.RegisterEvent(EventManager.EventID.EvoWeapon, OnEvoWeapon);
        EventManager.instance.RegisterEvent(EventManager.EventID.EquipUiDragingStop, OnDragingStop);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiUpdateSp, UpdateEquipTipState);

        // Runs on every enable, so reopening the window always shows fresh data.
        Timing.RunCoroutine(SetupEquipData());
    }

    private void OnDisable()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.ChangeWeapon, OnEventChangeWeapon);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.EnhanceWeapon, OnEnhanceWeapon);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.EvoWeapon, OnEvoWeapon);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.EquipUiDragingStop, OnDragingStop);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiUpdateSp, UpdateEquipTipState);
    }

    /// <summary>
    /// Loads both tables if needed, marks the current set button and works out how many owned
    /// weapons sit outside this set. It then replaces the element icon and fills the slots one per
    /// frame, summing their attack into textTotalAtk.
    /// </summary>
    IEnumerator<float> SetupEquipData()
    {
        TipManager.instance.CheckWeaponTipState();

        EventManager.instance.SendEvent(EventManager.EventID.UpdateCharacterData);

        //테이블을 한번만 읽게 하기
        if (weaponTable == null)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponTable>("weapon")));
            weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        }

        if (weaponStatTable == null)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponStatTable>("weapon_stat")));
            weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;
        }

        var zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();

        var count = listButtonSet.Length;
        for (int i = 0; i < count; i++)
        {
            listButtonSet[i].interactable = true;
        }
        // The current set's button is disabled so it cannot be picked again; CurrentEquipListIndex
        // must be a valid index into listButtonSet.
        listButtonSet[zalvanoCharacterData.CurrentEquipListIndex].interactable = false;

        var listEquipData = zalvanoCharacterData.GetEquipDataList();
        // Starts from all owned weapons and subtracts each filled slot, leaving the count of
        // weapons not in this set; for example 7 owned and 3 equipped gives 4, which later turns
        // empty slots red.
        int unequipCount = ZalvanoPlayerData.instance.ListEquipData.Count;

        for (int i = 0; i < listEquipData.Count; i++)
        {
            if (listEquipData[i].id != 0)
            {
                unequipCount--;
            }
        }

        // Removes the icon from the previous run so repeated rebuilds do not stack icons under
        // imageElement.
        Destroy(tmpElementIcon);
        // The icon prefab follows the element of the first slot's weapon; an empty first slot
        // loads the "none" icon. The layer is copied so the icon renders with its parent.
        if (listEquipData[0].id != 0)
        {
            ResourceManager.instance.LoadGameObject<Transform>("ElementIcon/" + weaponTable[listEquipData[0].id].element, (icon) =>
            {
                icon.SetParent(imageElement, false);
                tmpElementIcon = icon.gameObject;
                tmpElementIcon.layer = imageElement.gameObject.layer;
            });
        }
        else
        {
            ResourceManager.instance.LoadGameObject<Transform>("ElementIcon/none", (icon) =>
            {
                icon.SetParent(imageElement, false);
                tmpElementIcon = icon.gameObject;
                tmpElementIcon.layer = imageElement.gameObject.layer;
            });
        }
        yield return Timing.WaitForOneFrame;  //한프레임 대기

        //장착된 무기 아이템 셋업
        int totalAtk = 0;
        for (int i = 0; i < ZalvanoCharacterData.MAX_EQUIP_SOLT; i++)
        {
            // Stops if the window was hidden mid-fill. In that case the total attack text and the
            // tutorial loading flag are left untouched.
            if (gameObject.activeSelf == false)
            {
                yield break;
            }

            TipManager.TipType tipType = TipManager.TipType.none;

            var data = listEquipData[i];
            int weaponID = data.id;

            if (weaponID != 0)
            {
                WeaponData weaponData = weaponTable[weaponID];

                int weaponLv = data.level;
                // Attack is (level row atk + bonusAtk) * atkMod, truncated to int; for example
                // (100 + 20) * 1.5 = 180, while a product of 119.9 becomes 119.
                int weaponAtk = (int)((weaponStatTable[weaponLv].atk + weaponData.bonusAtk) * weaponData.atkMod);

                // Green is offered only below max level, when current SP plus the weapon's stored
                // exp reaches the sp value of the current level's stat row.
                if (data.level < weaponData.maxlevel)
                {
                    WeaponStatData statData = weaponStatTable[weaponLv];
                    if (ZalvanoPlayerData.instance.SP + data.exp >= statData.sp)
                    {
                        tipType = TipManager.TipType.green;
                    }
                }

                listEquipItemUI[i].Setup(i, tipType, weaponData, weaponLv, weaponAtk);
                totalAtk += weaponAtk;
            }
            else
            {
                // An empty slot turns red only while at least one owned weapon is outside this
                // set.
                if (unequipCount > 0)
                {
                    tipType = TipManager.TipType.red;
                }

                listEquipItemUI[i].Setup(i, tipType);

            }
            yield return Timing.WaitForOneFrame;

        }


        textTotalAtk.text = totalAtk.ToString();

        TutorialManager.instance.TargetUIloadingComplete = true;

    }

    /// <summary>
    /// Records the weapon-level-up tutorial step before rebuilding the slots.
    /// </summary>
    void OnEventChangeWeapon(params object[] args)
    {
        TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.WEAPON_LV_UP);

        Timing.RunCoroutine(SetupEquipData());
    }

    void OnEnhanceWeapon(params object[] args)
    {
        Timing.RunCoroutine(SetupEquipData());
    }

    void OnEvoWeapon(params object[] args)
    {
        Timing.RunCoroutine(SetupEquipData());
    }

    /// <summary>
    /// Ignored during a tutorial or while a slide runs. The slide goes left (-740) when the target
    /// set is higher and right (+740) otherwise. The signed offset nextIdx - currentIndex is added
    /// back in OnStartSetEquip; for example, from set 1 a click on 3 slides left with offset +2 and
    /// lands on set 3.
    /// </summary>
    public void OnClickSetBtn(int index)
    {
        if (TutorialManager.instance.IsDoingTutorial() == true)
        {
            return;
        }

        if (isPlay == true)
        {
            return;
        }
        isPlay = true;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        int currentIndex = ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipListIndex;
        int nextIdx = index;
        scrollItemInfo.SetActive(false);
        if (nextIdx > currentIndex)
        {
            TweenScrollLoop(nextIdx - currentIndex, -1, nextIdx - currentIndex);
        }
        else
        {
            TweenScrollLoop(currentIndex - nextIdx, 1, nextIdx - currentIndex);
        }

    }

    /// <summary>
    /// Always slides one 740-unit step in the given direction; only offset decides which set is
    /// loaded once the tween completes.
    /// </summary>
    void TweenScrollLoop(int distance, int direction, int offset)
    {
        LeanTween.moveX(scrollBg, direction * 740, .3f).setOnComplete(() =>
        {

            scrollItemInfo.SetActive(true);
            Timing.RunCoroutine(OnStartSetEquip(offset));
        });
    }

    /// <summary>
    /// Button states change only outside a tutorial, but the index is stored and the slots rebuilt
    /// in every case.
    /// </summary>
    void UpdateSetState(int index)
    {
        if (TutorialManager.instance.IsDoingTutorial() == false)
        {
            int count = listButtonSet.Length;
            for (int i = 0; i < count; i++)
            {
                listButtonSet[i].interactable = true;
            }
            listButtonSet[index].interactable = false;
        }

        ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipListIndex = index;
        Timing.RunCoroutine(SetupEquipData());

    }

    /// <summary>
    /// A negative index slides right and goes to the previous set; zero or more slides left to the
    /// next. Unlike the set buttons, this is not blocked during a tutorial.
    /// </summary>
    public void OnClickArrowBtn(int index)
    {
        if (isPlay == true)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        if (index <= -1)
        {
            isPlay = true;
            LeanTween.moveX(scrollBg, 740, .3f).setOnComplete(() =>
            {
                Timing.RunCoroutine(OnStartSetEquip(-1));

            });
        }
        else
        {
            isPlay = true;
            LeanTween.moveX(scrollBg, -740, .3f).setOnComplete(() =>
            {
                Timing.RunCoroutine(OnStartSetEquip(1));

            });
        }

    }

    /// <summary>
    /// An empty slot (id 0) opens a notice when the player owns no weapons, or the weapon change
    /// window otherwise. A filled slot opens the weapon window. The click sound plays only once one
    /// of those two windows has loaded.
    /// </summary>
    public void OnClickEquipSlotBtn(int index)
    {

        Debug.Log("OnClickEquipSlotBtn: index=" + index);
        if (ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipList[index] == 0)
        {
            if (ZalvanoPlayerData.instance.ListEquipData.Count == 0)
            {
                //장착할 무기가 없음 알림
                UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui) =>
                {
                    ui.Setup(LocalizationManager.instance.GetString("EQUIPUI_NO_WEAPON", true));
                });
            }
            else
            {
                //무기 장착창으로 이동
                UIManager.instance.OpenUI<WeaponChangeUI>("UI/ui_weaponchange", (ui) =>
                {
                    SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
                    ui.Setup(index);
                });
            }
        }
        else
        {
            //무기 수정창으로 이동
            UIManager.instance.OpenUI<WeaponUI>("UI/ui_weapon", (ui) =>
            {
                SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
                ui.Setup(index);
            });
        }
    }

    /// <summary>
    /// Both arrows start 6 units off their rest point and ping-pong back to 0 over 0.8 seconds; the
    /// right arrow starts 0.1 seconds later so the two are out of step.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);

        this.rectArrowL.gameObject.transform.localPosition = new Vector3(6, 0, 0);
        this.rectArrowR.gameObject.transform.localPosition = new Vector3(-6, 0, 0);

        LeanTween.moveX(this.rectArrowL, 0f, 0.8f).setLoopPingPong();
        LeanTween.moveX(this.rectArrowR, 0f, 0.8f).setLoopPingPong().delay = 0.1f;
    }

    /// <summary>
    /// Only starts the close animation and stops the arrow loops; the object stays active until
    /// OnAnimClose runs.
    /// </summary>
    public void Close()
    {
        if (gameObject.activeSelf == false)
        {
            return;
        }

        animator.Play(HASH_CLOSE);

        LeanTween.cancel(this.rectArrowL.gameObject);
        LeanTween.cancel(this.rectArrowR.gameObject);
    }

    public void OnAnimClose()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called while scrollBg is dragged; once its x passes either threshold, the drag is turned
    /// into a full one-step slide.
    /// </summary>
    public void OnScrollChange()
    {
        if (TutorialManager.instance.IsDoingTutorial() == true)
        {
            return;
        }

        if (isPlay == true)
        {
            return;
        }

        if (scrollBg.position.x >= moveValueMax)
        {
            isPlay = true;
            LeanTween.moveX(scrollBg, 740, .3f).setOnComplete(() =>
            {
                Timing.RunCoroutine(OnStartSetEquip(-1));

            });
        }
        else if (scrollBg.position.x <= moveValueMin)
        {
            isPlay = true;
            LeanTween.moveX(scrollBg, -740, .3f).setOnComplete(() =>
            {
                Timing.RunCoroutine(OnStartSetEquip(1));
            });
        }

    }

    /// <summary>
    /// When SP drops to 0 or below, green tips are cleared, because they depend on SP. Red tips are
    /// kept, because they depend on unequipped weapons. Nothing is turned green here when SP rises.
    /// </summary>
    public void UpdateEquipTipState(params object[] args)
    {
        if (ZalvanoPlayerData.instance.SP <= 0)
        {
            for (int i = 0; i < listEquipItemUI.Count; i++)
            {
                if (listEquipItemUI[i].currentTipType == TipManager.TipType.red)
                {
                    continue;
                }
                listEquipItemUI[i].UpdateTip(TipManager.TipType.none);
            }
        }
    }

    /// <summary>
    /// The new index wraps over five sets: 4 + 1 gives 0 and 0 - 1 gives 4. An offset of 0 skips
    /// the update. The background is recentered and isPlay cleared 0.1 seconds later, after the
    /// rebuild has started.
    /// </summary>
    IEnumerator<float> OnStartSetEquip(int p_add)
    {
        if (p_add != 0)
        {
            int nextIndex = ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipListIndex + p_add;
            if (nextIndex > 4)
            {
                nextIndex = 0;
            }
            else if (nextIndex < 0)
            {
                nextIndex = 4;
            }
            UpdateSetState(nextIndex);
        }

        yield return Timing.WaitForSeconds(.1f);
        scrollBg.localPosition = new Vector3(0, 0, 0);
        isPlay = false;
    }


    /// <summary>
    /// Recenters the background after 0.05 seconds and then starts another slide step with the same
    /// arguments.
    /// </summary>
    IEnumerator<float> OnStartRevertBgPos(int distance, int direction, int offset)
    {
        yield return Timing.WaitForSeconds(.05f);
        scrollBg.localPosition = new Vector3(0, 0, 0);

        TweenScrollLoop(distance, direction, offset);
    }

    /// <summary>
    /// A drag that ended without crossing a threshold eases back to 0 over 0.1 seconds. This is
    /// skipped during a slide so the two tweens do not compete.
    /// </summary>
    public void OnDragingStop(params object[] args)
    {
        if (isPlay == true)
        {
            return;
        }
        LeanTween.moveX(scrollBg, 0, .1f);
    }

}
