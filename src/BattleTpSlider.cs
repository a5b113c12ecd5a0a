/*
 * Animates the TP slider toward the latest TP count and reshapes it when the TP cap changes.
 * SetTpCount cancels any tween running on the slider's GameObject, then tweens the value from its
 * current level to count over 0.1 seconds. OnUpdateMaxTp, received through EventManager, sets
 * maxValue. When the cap differs from DEFAULT_MAX_TP it also shifts image_0 left and shows
 * image_1.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 技點滑桿動畫
/// </summary>
public class BattleTpSlider : MonoBehaviour
{
	public Slider sliderTp;		// 默認的slider
	public GameObject image_0;
	public GameObject image_1;
	GameObject currentSlider;	// 當前使用的滑桿

	void Awake()
	{
		// 初始化為預設
		sliderTp.maxValue = CharacterControllerBase.DEFAULT_MAX_TP;
		currentSlider = sliderTp.gameObject;

		EventManager.instance.RegisterEvent(EventManager.EventID.UpdateMaxTp, OnUpdateMaxTp);
	}

	void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateMaxTp, OnUpdateMaxTp);
	}

	void OnDisable()
	{
		LeanTween.cancel(currentSlider);
		Debug.Log(currentSlider.transform);
	}

	public void SetTpCount(int count)
	{
		LeanTween.cancel(currentSlider);
		LeanTween.value(currentSlider, OnTweenSlider, sliderTp.value, count, 0.1f);
	}

	void OnTweenSlider (float value)
	{
		sliderTp.value = value;
	}

	/// <summary>
	/// 更新TP上限, 並切換異常滑桿
	/// </summary>
	void OnUpdateMaxTp(params object[] args)
	{
		int value = (int)args[0];
		sliderTp.maxValue = value;
		if (value == CharacterControllerBase.DEFAULT_MAX_TP)
		{
			image_0.transform.localPosition = Vector3.zero;
			image_1.SetActive(false);
		}
		else
		{
			image_0.transform.localPosition = new Vector3(-71, 0, 0);
			image_1.SetActive(true);
		}
	}
}
