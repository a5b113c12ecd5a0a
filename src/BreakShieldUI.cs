/*
 * Panel that shows a shield's remaining hits and the time left on it. Setup stores the spell time.
 * ActiveUI shows the panel, fades it in and starts a countdown that tweens the time slider down to
 * 0 over spellTime. OnUpdateShieldValue moves the shield slider to the remaining fraction, and a
 * background slider trails it downward. DisableUI hides and resets everything, and closing the
 * panel stops the countdown.
 */
using System.Collections.Generic;
using System.Collections;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

public class BreakShieldUI : ZalvanoUIBase
{
    public GameObject activeObj;
    public Slider slider_shield, slider_shieldBg, slider_time;
    public Text timeText;

    public float FadeInTime = 0.8f;
    public CanvasGroup canvasGroup;

    float spellTime;
    int currentShieldCount;
    float fillSpeed = 0.3f;

    private CoroutineHandle coroutineStartCountdown;

    void Start()
    {
        
    }

    public void Setup(float p_spellTime)
    {
        spellTime = p_spellTime;
    }

    public void ActiveUI(int p_currentShieldCount)
    {
        activeObj.SetActive(true);
        currentShieldCount = p_currentShieldCount;

        LeanTween.alphaCanvas(canvasGroup, 1, FadeInTime);

        KillCountDown();
        coroutineStartCountdown = Timing.RunCoroutine(StartCountdown());
    }

    public void DisableUI()
    {
        // Returns early when the panel is already hidden, so the close event and resets are not
        // repeated.
        if (activeObj.activeSelf == false) return;

        canvasGroup.alpha = 0;
        activeObj.SetActive(false);
        KillCountDown();
        LeanTween.cancel(slider_shieldBg.gameObject);
        slider_shield.value = 1;
        slider_shieldBg.value = 1;
        slider_time.value = 1;

        EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
    }

    /// <summary>
    /// update shield
    /// </summary>
    public void OnUpdateShieldValue(int targetCount)
    {
        if (activeObj.activeSelf == false) return;
        
        // currentShieldCount is the count given to ActiveUI, so with 40 given and 10 left the
        // value is 0.25.
        float targetValue = ((float)targetCount / currentShieldCount);

        slider_shield.value = targetValue;
        // When the value rises, the background snaps to it at once. When it falls, the background
        // tweens down over fillSpeed seconds and trails behind the front bar.
        if (targetValue >= slider_shieldBg.value)
        {
            LeanTween.cancel(slider_shieldBg.gameObject);
            slider_shieldBg.value = targetValue;
        }
        else
        {
            LeanTween.cancel(slider_shieldBg.gameObject);
            LeanTween.value(slider_shieldBg.gameObject, OnTweenShieldSlider, slider_shieldBg.value, targetValue, fillSpeed);
        }
    }

    void OnTweenShieldSlider(float value)
    {
        slider_shieldBg.value = value;
    }

    IEnumerator<float> StartCountdown()
    {
        float tmpSpellTime = spellTime;

        LeanTween.cancel(slider_time.gameObject);
        LeanTween.value(slider_time.gameObject, OnTweenTimeSlider, slider_time.value, 0, tmpSpellTime);

        yield return Timing.WaitForSeconds(tmpSpellTime);
    }

    void OnTweenTimeSlider(float value)
    {
        slider_time.value = value;

        // The slider runs from 1 down to 0, so with spellTime 5 a value of 0.5 shows 2.5.
        float time = spellTime * value;
        timeText.text = time.ToString("F1");
    }

    void KillCountDown()
    {
        LeanTween.cancel(slider_time.gameObject);
        Timing.KillCoroutines(coroutineStartCountdown);
    }

    public override void OnClickCloseBtn()
    {
        KillCountDown();

        EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);

        base.OnClickCloseBtn();
    }
}
