/*
 * Keeps the HP slider in step with UpdateHpSlider events, listening from Awake until OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主角血量滑桿
/// </summary>
public class BattleHpSlider : MonoBehaviour
{
	public Slider sliderHp;

	void Awake()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.UpdateHpSlider, OnUpdateHpSlider);
	}

	void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateHpSlider, OnUpdateHpSlider);
	}

	/// <summary>
	/// 更新血量 (args: battleHP, battleHPMax)
	/// </summary>
	void OnUpdateHpSlider(params object[] args)
	{
		// The maximum is set before the value so that a new HP above the old maximum is not
		// clamped to it.
		sliderHp.maxValue = (int)args[1];
		sliderHp.value = (int)args[0];
	}
}
