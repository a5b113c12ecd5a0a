/*
 * Renders one chapter card. setup stores the chapter, partner and sections, clears the lock mask
 * and starts a coroutine. A main chapter unlocks when any section's dialog has been read, and a
 * sub chapter unlocks per section once the partner's rank reaches its reqValue. Locked sections
 * set bits in lockState, which is passed to the detail UI on click, and a fully locked card is
 * greyed and ignores clicks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MovementEffects;

public class StoryReviewUiUnit : MonoBehaviour
{
  private const string L10N_UI_STORY_REVIEW_UNLOCK_AMOUNT = "UI_STORY_REVIEW_UNLOCK_AMOUNT";
  private const string BANNER_PATH = "MainStoryBanner/";
  private const string CHARA_PATH = "CharaCut/";
  public Image Bg;
  public Transform bannerPos;
  public Text textTagName;
  public Text textTitleName;
  public RectTransform imgTitleBg;
  public Image imgStoryTop;
  public Image bannerGrey;
  public Text textNickname;
  public Text textName;
  public Text textUnlockAmount;
  public Image imgCharaTop;
  public Transform CharaPos;
  public Text textLocker;
  public GameObject[] objLock;
  public GameObject[] objunLock;
  /// <summary>
  /// Indexed by the Tab enum, so slot 0 holds the main layout and slot 1 the sub layout.
  /// </summary>
  public GameObject[] objUnitType = new GameObject[2];
  private ChapterData chapterData;
  private PartnerData partnerData;
  private List<SectionData> listSectionData = new List<SectionData>();
  private Color fontColor_grey = new Color(0.09803922f, 0.09803922f, 0.09803922f);
  private Color CharaCutLockColor = new Color(0.39215687f, 0.39215687f, 0.39215687f);
  /// <summary>
  /// Bit i is set when section i is locked, so with sections 0 and 2 locked the value is 5.
  /// </summary>
  private long lockState;
  private Vector2 titleBgDefaultSize = new Vector2(220f, 81f);
  private const float sizeOneWord = 25f;
  private int currentMap;
  private bool isClick;
  public Material greyMaterial;
  protected const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

  public void setup(ChapterData p_chapterData, PartnerData p_partnerData, List<SectionData> p_listSectionData)
  {
    this.chapterData = p_chapterData;
    this.partnerData = p_partnerData;
    this.listSectionData = p_listSectionData;
    // The mask is reset here because SaveLockState only ever adds bits.
    this.lockState = 0L;
    Timing.RunCoroutine(this.StartSetUnit());
  }

  private IEnumerator<float> StartSetUnit()
  {
    this.objUnitType[(int) this.chapterData.tab].SetActive(value: true);
    this.textTagName.text = this.chapterData.title;
    // Starts true and turns false once any section unlocks, so the card counts as locked only when
    // every section is.
    bool isLock = true;
    int unlocklevel = 0;
    switch (this.chapterData.tab)
    {
      case ChapterTable.Tab.main:
        for (int i = 0; i < this.listSectionData.Count; ++i)
        {
          SectionData sectionData = this.listSectionData[i];
          // ListReadedStoryID is matched against the section's dialog string, not its id.
          if (ZalvanoPlayerData.instance.ListReadedStoryID.Contains(sectionData.dialog))
          {
            isLock = false;
          }
          else
          {
            this.SaveLockState(i);
          }
        }
        if (isLock)
        {
          this.textLocker.text = this.chapterData.unlockText;
          this.imgStoryTop.material = this.greyMaterial;
          this.bannerGrey.gameObject.SetActive(value: true);
        }
        else
        {
          this.textTitleName.text = this.chapterData.name;
          // The width grows by 25 for each character beyond two, so a four-character name gives
          // 220 + 2 * 25 = 270, and a one-character name shrinks it.
          this.imgTitleBg.sizeDelta = new Vector2(this.titleBgDefaultSize.x + (this.textTitleName.text.Length - 2) * sizeOneWord, this.titleBgDefaultSize.y);
        }
        break;
      case ChapterTable.Tab.sub:
        if (this.listSectionData.Count > 0)
        {
          int unlockAmount = 0;
          // The partner comes from the first section's reqId, and if the player lacks that partner
          // every section is locked.
          ZalvanoPartnerData unlockPartnerData = ZalvanoPlayerData.instance.GetUnlockPartnerData(this.listSectionData[0].reqId);
          for (int i = 0; i < this.listSectionData.Count; ++i)
          {
            if (unlockPartnerData == null)
            {
              this.SaveLockState(i);
              continue;
            }
            SectionData sectionData = this.listSectionData[i];
            // With rank 3, for example, sections needing 1 and 3 unlock while one needing 5 stays
            // locked, giving an unlock amount of 2.
            if (unlockPartnerData.rank >= sectionData.reqValue)
            {
              isLock = false;
              ++unlockAmount;
            }
            else
            {
              this.SaveLockState(i);
            }
          }
          if (isLock)
          {
            this.textLocker.text = this.chapterData.unlockText;
            this.imgCharaTop.material = this.greyMaterial;
          }
          else
          {
            // Shows the unlocked count against the total section count, such as 2 of 3.
            this.textUnlockAmount.text = string.Format(LocalizationManager.instance.GetString(L10N_UI_STORY_REVIEW_UNLOCK_AMOUNT, true), unlockAmount, this.listSectionData.Count);
            this.textName.text = this.partnerData.name;
            this.textNickname.text = this.partnerData.skill1name;
          }
        }
        // The character cut loads only for sub chapters, and it is greyed and dimmed when the card
        // is locked.
        ResourceManager.instance.LoadGameObject<Transform>(CHARA_PATH + this.chapterData.chara, chara =>
        {
          if (null == chara)
            return;
          chara.SetParent(this.CharaPos, false);
          if (!isLock)
            return;
          chara.GetComponent<Image>().material = this.greyMaterial;
          chara.GetComponent<Image>().color = this.CharaCutLockColor;
        });
        break;
    }
    // The banner loads for both tabs, and a locked card greys it along with the name outline.
    ResourceManager.instance.LoadGameObject<Transform>(BANNER_PATH + this.chapterData.banner, banner =>
    {
      if (null == banner)
        return;
      banner.SetParent(this.bannerPos, false);
      if (!isLock)
        return;
      banner.GetComponent<Image>().material = this.greyMaterial;
      this.textName.GetComponent<Outline>().effectColor = this.fontColor_grey;
    });
    if (isLock)
    {
      // Setting isClick on a locked card makes OnClickBanner return at once.
      this.isClick = true;
      this.Bg.material = this.greyMaterial;
      this.textLocker.text = this.chapterData.unlockText;
      for (int i = 0; i < this.objLock.Length; ++i)
        this.objLock[i].SetActive(isLock);
      for (int i = 0; i < this.objunLock.Length; ++i)
        this.objunLock[i].SetActive(!isLock);
    }
    yield return Timing.WaitForOneFrame;
  }

  private void SaveLockState(int p_lockIdx)
  {
    long bit = 1L << p_lockIdx;
    this.lockState = this.lockState | bit;
  }

  public void OnClickBanner()
  {
    if (this.isClick)
      return;
    this.isClick = true;
    SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
    // isClick is cleared once the sub UI opens, and lockState tells that UI which sections are
    // locked.
    UIManager.instance.OpenUI<StoryReviewSubUI>("UI/ui_story_review_sub", ui =>
    {
      this.isClick = false;
      ui.Setup(this.chapterData.title, this.listSectionData, this.lockState);
    }, UIManager.TransferEffect.FADE);
  }
}
