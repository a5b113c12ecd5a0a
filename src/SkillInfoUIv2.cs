using UnityEngine;

/// <summary>
/// Skills and runes of the current character: one SkillInfoItemUI per skill slot, where the rune
/// of each skill is chosen and written to CurrentSkillRuneList.
/// </summary>
public class SkillInfoUIv2 : ZalvanoUIBase
{
    public SkillInfoItemUI[] listSkillInfoItemUI = new SkillInfoItemUI[ZalvanoCharacterData.MAX_SKILL_SOLT];

    public void Setup()
    {
        // The item index is the skill slot index, 0 to 3.
        for (int i = 0; i < listSkillInfoItemUI.Length; i++)
        {
            listSkillInfoItemUI[i].Setup(i);
        }

        // The rune tutorial waits for this screen to be filled.
        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
