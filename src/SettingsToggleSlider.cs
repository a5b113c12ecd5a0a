/*
 * Drives a Slider as an animated on/off switch: Setup snaps it straight to 1 or 0 without raising
 * onSliderToggle, while OnClickToggleSilder flips toggleEnable, raises the event with the new
 * state, then tweens the value there over 0.1 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsToggleSlider : MonoBehaviour
{
	[Serializable]
	public class OnSliderToggle : UnityEngine.Events.UnityEvent<SettingsToggleSlider, bool>
	{
	}

	private const float MAX_VALUE = 1f;

	private const float MIN_VALUE = 0f;

	private const float TWEEN_TIME = 0.1f;

	public Slider slider;

	public OnSliderToggle onSliderToggle;

	private bool toggleEnable;

	public void Setup(int enable)
	{
		if (enable == 1)
		{
			Setup(true);
		}
		else
		{
			Setup(false);
		}
	}

	public void Setup(bool enable)
	{
		toggleEnable = enable;
		if (toggleEnable)
		{
			slider.value = MAX_VALUE;
		}
		else
		{
			slider.value = MIN_VALUE;
		}
	}

	private void ToggleSlider(bool enable)
	{
		toggleEnable = enable;
		if (onSliderToggle != null)
		{
			onSliderToggle.Invoke(this, toggleEnable);
		}
		// Cancelling first keeps an unfinished tween from a fast earlier click from writing into
		// the slider alongside the new one.
		LeanTween.cancel(slider.gameObject);
		if (toggleEnable)
		{
			LeanTween.value(slider.gameObject, OnTweenSlider, slider.value, MAX_VALUE, TWEEN_TIME);
		}
		else
		{
			LeanTween.value(slider.gameObject, OnTweenSlider, slider.value, MIN_VALUE, TWEEN_TIME);
		}
	}

	private void OnTweenSlider(float value)
	{
		slider.value = value;
	}

	public void OnClickToggleSilder()
	{
		ToggleSlider(!toggleEnable);
	}
}
