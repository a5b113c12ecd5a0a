/*
 * Skill cut-in overlay drawn behind its siblings that closes on the cut-in animation event and
 * also by a timer 2.1 seconds after Start.
 */
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

public class ZalvanoSkillCutinUI : ZalvanoUIBase
{
    void Start()
    {
        transform.SetAsFirstSibling();
        Timing.RunCoroutine(StartAutoCloseUI());
    }

    IEnumerator<float> StartAutoCloseUI()
    {
        yield return Timing.WaitForSeconds(2.1f);    //發動Skill的時間 : 避免提早關閉而出現卡在battle的狀況
        UIManager.instance.CloseUI(gameObject);
    }

    public void OnAnimCutinFinish()
    {
        UIManager.instance.CloseUI(gameObject);
    }
}
