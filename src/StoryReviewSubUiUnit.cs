/*
 * One button in the story review list that passes its index to the owning panel's callback when
 * clicked, unless it is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryReviewSubUiUnit : MonoBehaviour
{
  /// <summary>
  /// About 149, 208 and 255 out of 255 for red, green and blue, applied only to unlocked titles.
  /// </summary>
  private Color fontColorInteractable = new Color(0.58431375f, 0.8156863f, 1f);
  public Text textTitle;
  public Button btn;
  private StoryReviewSubUiUnit.OnClickUnitCallback m_cb;
  private int idx;
  private bool isLock;

  public void Setup(int p_idx, string p_textTitle, bool p_isLock, StoryReviewSubUiUnit.OnClickUnitCallback p_cb)
  {
    this.idx = p_idx;
    this.textTitle.text = p_textTitle;
    this.isLock = p_isLock;
    // Unlocked entries get the interactable colour; locked ones keep the prefab's look and are disabled.
    if (!this.isLock)
      this.textTitle.color = this.fontColorInteractable;
    this.btn.interactable = !this.isLock;
    this.m_cb = p_cb;
  }

  public void OnClickUnit()
  {
    // Locked units ignore clicks even if the button is made interactable elsewhere, and a unit
    // without a callback does nothing.
    if (this.isLock || this.m_cb == null)
      return;
    this.m_cb(this.idx);
  }

  public delegate void OnClickUnitCallback(int idx);
}
