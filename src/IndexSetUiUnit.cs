/*
 * One selectable entry in the home-screen setting list, showing a character or background icon for
 * an IndexSetData. setup stores the data, the lock state, the list index and a selection callback,
 * then starts a MEC coroutine that requests the icon prefab and parents it under iconPos. imgBg
 * serves as the selection highlight: setup and UpdateBg toggle it, and OnClickUnit ignores clicks
 * while it is on. A click reports the index through the callback and broadcasts
 * HomeTopChangeSetting with the entry id and lock flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class IndexSetUiUnit : MonoBehaviour
{
    private IndexSetUI.OnClickUnitCallback m_cb;

    private const string BG_ICON_PATH = "LocationIcon/";
    private const string CHARA_ICON_PATH = "PartnerIcon/";

    private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

    private int idx;
    private bool isLock = false;
    private IndexSetData indexSetData;
    public IndexSetData m_IndexSetData { get { return indexSetData; } }

    public Transform iconPos;
    public Image imgBg;
    public Text textBgName;
    public GameObject imgTip;

    Color fontColor_grey = new Color(159f / 255f, 175f / 255f, 192f / 255f);
    Color fontColor_greyOutline = new Color(5f / 255f, 48f / 255f, 96f / 255f);
    /// <summary>
    /// White with alpha 153/255 (about 0.6), so a locked icon's sprite is drawn semi-transparent
    /// rather than tinted.
    /// </summary>
    Color imgColor_grey = new Color(255f / 255f, 255f / 255f, 255f / 255f, 1f / 255f * 153f);

    public void setup(IndexSetData p_indexSetData, bool p_isLock, int p_idx, bool p_isSelect, IndexSetUI.OnClickUnitCallback p_cb)
    {
        indexSetData = p_indexSetData;

        isLock = p_isLock;
        idx = p_idx;

        // A selected entry shows its highlight at once; a locked one has it switched off again in
        // the load callback.
        imgBg.enabled = p_isSelect;

        m_cb = p_cb;
        Timing.RunCoroutine(StartSetUnit());
    }

    IEnumerator<float> StartSetUnit()
    {
        switch (indexSetData.type)
        {
            case IndexSetTable.IndexSetType.defaultChara:
            case IndexSetTable.IndexSetType.chara:

                // Both character types load from PartnerIcon/ plus the icon name; the callback
                // reads isLock and imgTip when the load completes, and skips everything if the
                // load returns null.
                ResourceManager.instance.LoadGameObject(CHARA_ICON_PATH + indexSetData.icon, (Transform icon) =>
                {
                    if (null != icon)
                    {
                        icon.SetParent(iconPos, false);
                        if (isLock)
                        {
                            icon.GetComponent<Image>().color = imgColor_grey;
                            imgBg.enabled = false;
                            imgTip.SetActive(false);
                        }
                        else
                        {
                            // Only unlocked character entries can show the tip badge; whether it
                            // shows is decided by TipManager for this entry's reqId.
                            imgTip.SetActive(TipManager.instance.CheckSingleHomeTopSettingTip(indexSetData.reqId));
                        }
                    }
                });

                break;
            case IndexSetTable.IndexSetType.defaultBg:
            case IndexSetTable.IndexSetType.background:
                // Background entries also show their name; character entries do not set this text.
                textBgName.text = indexSetData.name;
                ResourceManager.instance.LoadGameObject(BG_ICON_PATH + indexSetData.icon, (Transform icon) =>
                {
                    if (null != icon)
                    {
                        icon.SetParent(iconPos, false);
                        if (isLock)
                        {
                            icon.GetComponent<Image>().color = imgColor_grey;
                            imgBg.enabled = false;
                        }
                    }
                });
                break;
        }
        // The coroutine ends after one frame whether or not the requested icon loads have
        // finished.
        yield return Timing.WaitForOneFrame;
    }

    public void UpdateBg(bool p_active)
    {
        imgBg.enabled = p_active;
    }

    public void OnClickUnit()
    {
        // Clicking the entry that is already highlighted does nothing, so re-picking the current
        // choice sends neither the callback nor the event.
        if (imgBg.enabled) return;
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        // Only for unlocked entries of type chara, not defaultChara: stores the read state in
        // PlayerPrefs under a key formatted with reqId and hides the badge.
        if (!isLock && indexSetData.type == IndexSetTable.IndexSetType.chara)
        {
            var key = string.Format(TipManager.instance.KEY_TIP_HOME_TOP_SETTTING, indexSetData.reqId);
            PlayerPrefs.SetInt(key, (int)TipStatus.Readed);
            imgTip.SetActive(false);
        }

        m_cb(idx);

        // Locked entries still invoke the callback and send the event; the isLock value in the
        // payload lets listeners tell them apart.
        EventManager.instance.SendEvent(EventManager.EventID.HomeTopChangeSetting, new object[] { indexSetData.id, isLock });
    }
}
