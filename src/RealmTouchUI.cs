/*
 * Animation-event hooks: the start clears m_AnimEnd, the end sets it and closes the UI, and a
 * sound hook plays the named effect.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using MovementEffects;

public class RealmTouchUI : ZalvanoUIBase
{
    private bool m_animEnd;

    public bool m_AnimEnd { get { return m_animEnd; } }

    public void OnAnimatorStart()
    {
        m_animEnd = false;
    }

    public void OnAnimatorEnd()
    {
        m_animEnd = true;

        OnClickCloseBtn();
    }

    public void OnAnimPlaySound(string soundName)
    {
        SoundManager.instance.PlaySound(soundName);
    }
}
