/*
 * Drives a layered UI background in which bg_1 is only resized and faded, while bg_2 and bg_3
 * slide right along local x and are wrapped back by a fixed step so they loop. While scrolling is
 * enabled, Update moves both layers at their scroll speeds; otherwise it drifts only bg_3 at
 * autoScrollSpeed_3. EnableScroll(true) stores a target for each layer, and a later
 * EnableScroll(false) snaps the layers to those targets, so the two calls work as a pair.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicBackground : MonoBehaviour
{
	/// <summary>
	/// Wrap step used by RepositionBg, which keeps a layer between -1080 and 360 on x.
	/// </summary>
	private static readonly Vector3 BG_WIDTH = new Vector3 (720, 0, 0);
	public Transform bg_1;
	public Transform bg_2;
	public float scrollSpeed_2;
	public Transform bg_3;
	public float scrollSpeed_3;
	public float autoScrollSpeed_3;
	protected bool isEnableScroll = false;
	Vector3 targetPos_2;
	Vector3 targetPos_3;

	protected virtual void Update()
	{
		if( isEnableScroll )
		{
			// A speed of zero or less leaves the layer still, and a missing layer is skipped.
			if (scrollSpeed_2 > 0 && bg_2 != null) {
				bg_2.localPosition += new Vector3 (scrollSpeed_2 * Time.deltaTime, 0, 0);
				RepositionBg (bg_2);
			}

			if (scrollSpeed_3 > 0 && bg_3 != null) {
				bg_3.localPosition += new Vector3 (scrollSpeed_3 * Time.deltaTime, 0, 0);
				RepositionBg (bg_3);
			}
		}
		else
		{
			if (autoScrollSpeed_3 > 0 && bg_3 != null) {
				bg_3.localPosition += new Vector3 (autoScrollSpeed_3 * Time.deltaTime, 0, 0);
				RepositionBg (bg_3);
			}
		}
	}

	/// <summary>
	/// bg_1 must be assigned, while bg_2 and bg_3 are optional. Each layer gets width times
	/// groupNum and keeps its own height, so 1012 with groupNum 2 gives 2024.
	/// </summary>
	public virtual void SetBgWidth( float width = 1012f, int groupNum = 1 )
	{
		Vector2 size = bg_1.GetComponent<RectTransform> ().sizeDelta;
		float sizeX = width * groupNum;
		bg_1.GetComponent<RectTransform> ().sizeDelta = new Vector2 (sizeX, size.y);
		if (bg_2 != null) {
			size = bg_2.GetComponent<RectTransform> ().sizeDelta;
			bg_2.GetComponent<RectTransform> ().sizeDelta = new Vector2 (sizeX, size.y);
		}
		if (bg_3 != null) {
			size = bg_3.GetComponent<RectTransform> ().sizeDelta;
			bg_3.GetComponent<RectTransform> ().sizeDelta = new Vector2 (sizeX, size.y);
		}
	}

	public virtual void EnableScroll(bool isEnable, int areaPosIndex = 0)
	{
		isEnableScroll = isEnable;

		if (isEnableScroll) 
		{
			if (bg_2 != null) {
				// Target is two seconds of travel ahead at the current speed, so x 100 at speed 30
				// gives 160. It is applied only when scrolling is turned off.
				targetPos_2 = bg_2.localPosition + (new Vector3 (scrollSpeed_2 * 2, 0, 0));
			}
			if (bg_3 != null) {
				targetPos_3 = bg_3.localPosition + (new Vector3 (scrollSpeed_3 * 2, 0, 0));
			}
		} 
		else 
		{
			if (bg_2 != null) {
				bg_2.localPosition = targetPos_2;
				RepositionBg (bg_2);
			}
			if (bg_3 != null) {
				bg_3.localPosition = targetPos_3;
				RepositionBg (bg_3);
			}
		}
	}

	public virtual void SetOffsetY( int areaPosIndex )
	{

	}

	public virtual void RevertOffsetY()
	{

	}

	/// <summary>
	/// Wraps by one step per call, so x 365 becomes -355 and x -1080 becomes -360. A layer far
	/// outside the window, such as x 1200, needs two calls: first to 480, then to -240.
	/// </summary>
	protected void RepositionBg(Transform bg)
	{
		if (bg.localPosition.x <= -1080)
			bg.localPosition += BG_WIDTH;
		else if (bg.localPosition.x >= 360)
			bg.localPosition -= BG_WIDTH;
	}

	public void FadeIn(float p_time)
	{
		if (null != bg_1)
			LeanTween.color(bg_1.GetComponent<RectTransform>(), Color.white, p_time);

		if (null != bg_2)
			LeanTween.color(bg_2.GetComponent<RectTransform>(), Color.white, p_time);

		if (null != bg_3)
			LeanTween.color(bg_3.GetComponent<RectTransform>(), Color.white, p_time);
	}

	public void FadeOut(float p_time)
	{
		if (null != bg_1)
			LeanTween.color(bg_1.GetComponent<RectTransform>(), Color.black, p_time);

		if (null != bg_2)
			LeanTween.color(bg_2.GetComponent<RectTransform>(), Color.black, p_time);

		if (null != bg_3)
			LeanTween.color(bg_3.GetComponent<RectTransform>(), Color.black, p_time);
	}
}
