/*
 * Fills one god realm banner in the list built by FieldOfGodUI. Setup stores the lock flag,
 * outline sprites, realm data, lock caption and entry callback, then starts StartSetUnit.
 * StartSetUnit writes the name, title and difficulty text, loads the banner and character art
 * asynchronously, and shows either the BP cost pips or the lock overlay. Locked art is greyed and
 * tinted inside the load callbacks. OnClickBanner opens GodRealmUI with the same data and
 * callback, unless the banner is locked or a window is already opening.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FieldOfGodUiUnit : MonoBehaviour
{
    /// <summary>
    /// Entry callback that is only passed on to GodRealmUI; this class never invokes it.
    /// </summary>
    FieldOfGodUI.OnClickBannerCallback m_cb;

    const string L10N_UI_MAIN_STORY_TEXT_EASY = "UI_MAIN_STORY_TEXT_EASY";
    const string L10N_UI_MAIN_STORY_TEXT_NORMAL = "UI_MAIN_STORY_TEXT_NORMAL";
    const string L10N_UI_MAIN_STORY_TEXT_HARD = "UI_MAIN_STORY_TEXT_HARD";
    const string L10N_UI_MAIN_STORY_TEXT_NIGHTMARE = "UI_MAIN_STORY_TEXT_NIGHTMARE";
    const string L10N_UI_FIELD_OF_GOD_VERY_DIFFICULTE = "UI_FIELD_OF_GOD_VERY_DIFFICULTE";

    const string BANNER_PATH = "MainStoryBanner/";
    const string CHARA_PATH = "CharaCut/";

    public Transform bannerPos;
    public Transform CharaPos;

    public Text textBossName;
    public Text textTag;
    public Text textLocker;
    public Text textDifficulty;

    public Image[] bgAndTag;

    /// <summary>
    /// Holds one pip per BP point; a realm's bpCost above this array's length would index past its
    /// end when the pips are activated.
    /// </summary>
    public GameObject[] cost = new GameObject[5];
    public GameObject[] objLock;
    public GameObject[] objunLock;

    public Image bannerGrey;
    public Material greyMaterial;
    /// <summary>
    /// The grey overlay's alpha depends on the tab: 138/255 for areaboss and 55/255 for fairy; any
    /// other tab keeps the overlay's existing colour.
    /// </summary>
    private Color bossLockBgColor = new Color(1f, 1f, 1f, 138f / 255);
    private Color FairyLockBgColor = new Color(1f, 1f, 1f, 55f / 255);
    private Color CharaCutLockColor = new Color(21f / 255, 21f / 255, 21f / 255);
    private Color fontColor_grey = new Color( 25f / 255, 25f / 255, 25f / 255);

    private bool isLock;
    private GodRealmTab godRealmTab;
    private GodRealmData godRealmData;
    private string reqGodRealmBossName;
    private const int BP_COST_MAX = 5;

    /// <summary>
    /// Set while GodRealmUI is opening, and permanently for locked banners, so OnClickBanner
    /// ignores further taps.
    /// </summary>
    private bool isClick;
    //Sound
    const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

    public void Setup(bool p_isLock, Sprite p_spriteBg, Sprite p_spriteTag, GodRealmData p_godRealmData, string p_reqGodRealmBossName, FieldOfGodUI.OnClickBannerCallback p_cb)
    {
        this.isLock = p_isLock;

        // Index 0 is the banner background and index 1 the tag, so both entries must be assigned
        // in the prefab.
        this.bgAndTag[0].sprite = p_spriteBg;
        this.bgAndTag[1].sprite = p_spriteTag;

        godRealmData = p_godRealmData;
        reqGodRealmBossName = p_reqGodRealmBossName;
        godRealmTab = godRealmData.tab;
        m_cb = p_cb;
        Timing.RunCoroutine(StartSetUnit());
    }

    IEnumerator<float> StartSetUnit()
    {
        int i = 0;
        textBossName.text = godRealmData.name;
        textTag.text = godRealmData.title;

        // A difficulty outside these cases leaves the difficulty text unchanged.
        switch (godRealmData.difficulty)
        {
            case GodRealmTable.Difficulty.easy:
                textDifficulty.text = LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_EASY);
                break;
            case GodRealmTable.Difficulty.normal:
                textDifficulty.text = LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_NORMAL);
                break;
            case GodRealmTable.Difficulty.hard:
                textDifficulty.text = LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_HARD);
                break;
            case GodRealmTable.Difficulty.nightmare:
                textDifficulty.text = LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_NIGHTMARE);
                break;
            case GodRealmTable.Difficulty.fairyqueen:
                textDifficulty.text = LocalizationManager.instance.GetString(L10N_UI_FIELD_OF_GOD_VERY_DIFFICULTE);
                break;
            default:
                break;
        }

        string bgPath = BANNER_PATH + godRealmData.bg;
        // The banner can finish loading later; the callback reads isLock when it runs, so the
        // value stored in Setup applies.
        ResourceManager.instance.LoadGameObject<Transform>(bgPath, delegate (Transform banner)
        {
            if (null != banner)
            {
                banner.SetParent(bannerPos, false);
                if (isLock)
                {
                    // Locking swaps in greyMaterial, darkens the text outlines and shows the
                    // translucent bannerGrey overlay.
                    banner.GetComponent<Image>().material = greyMaterial;
                    textTag.GetComponent<Outline>().effectColor = fontColor_grey;
                    textBossName.GetComponent<Outline>().effectColor = fontColor_grey;
                    bannerGrey.gameObject.SetActive(true);

                    switch (godRealmData.tab)
                    {
                        case GodRealmTab.areaboss:
                            bannerGrey.color = bossLockBgColor;
                            break;
                        case GodRealmTab.fairy:

                            bannerGrey.color = FairyLockBgColor;
                            break;
                        default:
                            
                            break;
                    }

                }
            }
        });

        string charaPath = CHARA_PATH + godRealmData.chara;
        ResourceManager.instance.LoadGameObject<Transform>(charaPath, delegate (Transform chara)
        {
            if (null != chara)
            {
                chara.SetParent(CharaPos, false);
                if (isLock)
                {
                    // Locked character art is tinted near-black, leaving only its silhouette.
                    chara.GetComponent<Image>().color = CharaCutLockColor;
                }
            }
        });


        // Unlocked banners light bpCost pips and leave the lock and unlock objects in their prefab
        // state.
        if (!isLock)
        {
            int bpCost = godRealmData.bpCost;
            for (i = 0; i < bpCost; ++i)
            {
                cost[i].SetActive(true);
            }
        }
        else
        {
            // Locked banners stay unclickable, because only GodRealmUI's open callback clears
            // isClick.
            isClick = true;
            textLocker.text = reqGodRealmBossName;

            for (i = 0; i < objLock.Length; ++i)
            {
                objLock[i].SetActive(isLock);
            }

            for (i = 0; i < objunLock.Length; ++i)
            {
                objunLock[i].SetActive(!isLock);
            }
        }
        yield return Timing.WaitForOneFrame;
    }

    public void OnClickBanner()
    {
        if (isClick)
        {
            return;
        }
        // The flag is set before opening so taps during the fade cannot open a second window; it
        // clears after the window's open callback has run Setup.
        isClick = true;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        UIManager.instance.OpenUI<GodRealmUI>("UI/ui_god_realm", delegate (GodRealmUI ui)
        {
            ui.Setup(godRealmData, m_cb);

            isClick = false;
        }, UIManager.TransferEffect.FADE);
    }
}
