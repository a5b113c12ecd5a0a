using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MovementEffects;

/// <summary>
/// Lists a chapter's sections and replays a section's dialog when an unlocked one is picked.
/// </summary>
public class StoryReviewSubUI : ZalvanoUIBase
{
  private List<SectionData> listSectionData = new List<SectionData>();
  private List<StoryReviewSubUiUnit> units = new List<StoryReviewSubUiUnit>();
  public StoryReviewSubUiUnit unit;
  public Transform content;
  public Text textTitle;
  private long lockState;
  private bool isClick;

  public void Setup(string strTitle, List<SectionData> p_listSectionData, long p_lockState)
  {
    this.textTitle.text = strTitle;
    this.lockState = p_lockState;
    this.listSectionData = p_listSectionData;
    Timing.RunCoroutine(this.StartSetUI());
  }

  private IEnumerator<float> StartSetUI()
  {
    for (int i = 0; i < this.listSectionData.Count; ++i)
    {
      SectionData sectionData = this.listSectionData[i];
      StoryReviewSubUiUnit storyReviewSubUiUnit = Object.Instantiate<StoryReviewSubUiUnit>(this.unit);
      ((Component) storyReviewSubUiUnit).gameObject.SetActive(true);
      ((Component) storyReviewSubUiUnit).transform.SetParent(this.content, false);
      this.units.Add(storyReviewSubUiUnit);
      string p_textTitle = string.Empty;
      if (this.IsLock(i))
      {
        // Locked sections show their unlock hint in place of the title.
        p_textTitle = sectionData.unlockText;
        storyReviewSubUiUnit.Setup(i, p_textTitle, true, new StoryReviewSubUiUnit.OnClickUnitCallback(this.OnClickSubCb));
      }
      else
      {
        p_textTitle = string.Format("{0} {1}", (object) sectionData.title, (object) sectionData.name);
        storyReviewSubUiUnit.Setup(i, p_textTitle, false, new StoryReviewSubUiUnit.OnClickUnitCallback(this.OnClickSubCb));
      }
    }
    yield return Timing.WaitForOneFrame;
  }

  private bool IsLock(int idx)
  {
    // Reads the bit that SaveLockState set in StoryReviewUiUnit; a set bit means locked.
    long num = 1 << idx;
    return ((long) this.lockState & num) == num;
  }

  private void OnClickSubCb(int idx)
  {
    if (this.isClick)
      return;
    SoundManager.instance.PlaySound(ZalvanoUIBase.SOUNDFX_BTN_SOUND_OPEN);
    // Stays set until the dialog finishes, so only one dialog plays at a time.
    this.isClick = true;
    SectionData tempData = this.listSectionData[idx];
    if (tempData != null)
    {
      // Collected before loading, so the same windows hidden here are shown again when the dialog
      // ends.
      ZalvanoUIBase[] UIs = ((Component) UIManager.instance.UIParent).GetComponentsInChildren<ZalvanoUIBase>();
      ResourceManager.instance.LoadGameObject<DialogManager2>("Dialog/DialogManager2", (ResourceManager.LoadComplete<DialogManager2>) (comp =>
      {
        foreach (ZalvanoUIBase zalvanoUiBase in UIs)
          ((Component) zalvanoUiBase).gameObject.SetActive(false);
        comp.StartDialog(tempData.dialog, (DialogManager2.DialogFinish) (dialogID =>
        {
          this.isClick = false;
          foreach (ZalvanoUIBase zalvanoUiBase in UIs)
            ((Component) zalvanoUiBase).gameObject.SetActive(true);
        }), false);
      }));
    }
    else
      this.isClick = false;
  }

  public override void OnClickCloseBtn()
  {
    SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
    base.OnClickCloseBtn();
  }
}
