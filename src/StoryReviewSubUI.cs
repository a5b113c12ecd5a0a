/*
 * Lists the sections of a story chapter for replay and plays the chosen section's dialog. Setup
 * stores the title, a lock bitmask and the section list, then a MEC coroutine clones the unit
 * template once per section under content. Clicking an unlocked unit loads DialogManager2, hides
 * every ZalvanoUIBase under the UI parent while the dialog runs and shows them again when it ends.
 * isClick blocks further clicks from the first click until the dialog's end callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MovementEffects;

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
      StoryReviewSubUiUnit newUnit = Object.Instantiate<StoryReviewSubUiUnit>(this.unit);
      newUnit.gameObject.SetActive(true);
      newUnit.transform.SetParent(this.content, false);
      this.units.Add(newUnit);
      string title = string.Empty;
      if (this.IsLock(i))
      {
        // Locked sections show their unlock hint in place of the title and name.
        title = sectionData.unlockText;
        newUnit.Setup(i, title, true, new StoryReviewSubUiUnit.OnClickUnitCallback(this.OnClickSubCb));
      }
      else
      {
        title = string.Format("{0} {1}", sectionData.title, sectionData.name);
        newUnit.Setup(i, title, false, new StoryReviewSubUiUnit.OnClickUnitCallback(this.OnClickSubCb));
      }
    }
    yield return Timing.WaitForOneFrame;
  }

  private bool IsLock(int idx)
  {
    // A set bit idx means section idx is locked; for example lockState 5 (binary 101) locks
    // sections 0 and 2.
    long mask = 1 << idx;
    return (this.lockState & mask) == mask;
  }

  private void OnClickSubCb(int idx)
  {
    if (this.isClick)
      return;
    SoundManager.instance.PlaySound(ZalvanoUIBase.SOUNDFX_BTN_SOUND_OPEN);
    this.isClick = true;
    SectionData tempData = this.listSectionData[idx];
    // A null section releases the click guard at once instead of leaving every later click
    // blocked.
    if (tempData != null)
    {
      // The UI list is captured before loading, so exactly the same set, this panel included, is
      // hidden and later shown again.
      ZalvanoUIBase[] UIs = UIManager.instance.UIParent.GetComponentsInChildren<ZalvanoUIBase>();
      ResourceManager.instance.LoadGameObject<DialogManager2>("Dialog/DialogManager2", comp =>
      {
        foreach (ZalvanoUIBase ui in UIs)
          ui.gameObject.SetActive(false);
        comp.StartDialog(tempData.dialog, dialogID =>
        {
          this.isClick = false;
          foreach (ZalvanoUIBase ui in UIs)
            ui.gameObject.SetActive(true);
        }, false);
      });
    }
    else
      this.isClick = false;
  }

  public override void OnClickCloseBtn()
  {
    // Plays the click sound before the base close handling runs.
    SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
    base.OnClickCloseBtn();
  }
}
