/*
 * Banner that shows a boss skill name. Setup sets the text, stores an optional finish callback and
 * subscribes to CloseBossSkillEffectUI. When that event arrives, OnCloseUI unsubscribes and closes
 * the banner through UIManager with an animated transition, passing the callback on.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossSkillEffectUI : ZalvanoUIBase
{
    public Text textSkillName;
    private UIManager.CloseComplete onEffectFinish;

    public void Setup(string skillName, UIManager.CloseComplete p_onEffectFinish = null)
    {
        textSkillName.text = skillName;
        onEffectFinish = p_onEffectFinish;
        EventManager.instance.RegisterEvent(EventManager.EventID.CloseBossSkillEffectUI, OnCloseUI);
    }

    public void OnCloseUI(params object[] args)
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.CloseBossSkillEffectUI, OnCloseUI);
        UIManager.instance.CloseUI(gameObject, onEffectFinish, UIManager.TransferEffect.ANIMATION);
    }
}
