/*
 * Shows a pop-up for a newly unlocked character skill, rune or partner skill, one pop-up at a
 * time. Each Setup overload fills the texts and sound and then calls SetInfoData. SetInfoData adds
 * the pop-up to the shared UIManager.unlockUiList, hides it and loads its icon. After the icon
 * loads, ApplyUI waits until this pop-up is first in that list before showing it. Confirm removes
 * the front entry, which lets the next pop-up in the list show. Closing may start a skill
 * tutorial.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillUnlockUI : ZalvanoUIBase
{
    private enum UnlockKey
    {
        UNLOCK_CHARACTER_SKILL,
        UNLOCK_CHARACTER_RUNE,
        UNLOCK_PARTNER_SKILL,
    }

    /// <summary>
    /// The state hash is computed once, so playing the animation needs no string lookup.
    /// </summary>
    private static readonly int HASH_SHOW = Animator.StringToHash("show");

    private const string SKILL_ICON_PATH = "SkillUnlockIcon/";
    private const string RUNE_ICON_PATH = "RuneIcon/rune_";
    private const string PARTNER_ICON_PATH = "PartnerSkillIcon/";

    [SerializeField]
    private Text m_title;

    [SerializeField]
    private Text m_name;

    [SerializeField]
    private Text m_desc;

    [SerializeField]
    private Image currentIcon;

    [SerializeField]
    private Image[] descBgs;

    public Animator animator;

    private const string SOUNDFX_PLAYER_SKILL_UNLOCK = "skill_chain";
    private const string SOUNDFX_PARTNER_SKILL_UNLOCK = "lvup_general";

    /// <summary>
    /// The sound for this pop-up, chosen by Setup and played when the pop-up appears.
    /// </summary>
    private string playSoundName = string.Empty;

    /// <summary>
    /// Set by the skill and rune setups. When set, closing starts the first skill tutorial that is
    /// not yet complete.
    /// </summary>
    private bool hasTutorial;
    /// <summary>
    /// Keeps a second Confirm tap from removing another pop-up's entry from the list.
    /// </summary>
    private bool isClick;

    /// <summary>
    /// Background width per character of the description. The height is fixed for both layouts.
    /// </summary>
    private const float DESC_BG_WIDTH = 41.0f;
    private const float DESC_BG_HEIGHT = 80.0f;
    /// <summary>
    /// Characters treated as the first row. In the two-row layout only the characters beyond these
    /// widen the second background.
    /// </summary>
    private const float DESC_ROW_MAX = 20.0f;
    private const float DESC_ROW_HEIGHT = 32.0f;


    void Start()
    {
    }

    public void Setup(SkillData p_skillData)
    {
        m_title.text = LocalizationManager.instance.GetString(UnlockKey.UNLOCK_CHARACTER_SKILL.ToString(), false);

        m_name.text = p_skillData.skillname;
        m_desc.text = p_skillData.skill_des;

        playSoundName = SOUNDFX_PLAYER_SKILL_UNLOCK;

        SetInfoData(UnlockKey.UNLOCK_CHARACTER_SKILL, p_skillData.skill_icon);

        //trigger tutorial
        if (p_skillData.id == 1)
        {
            hasTutorial = true;
        }
    }

    public void Setup(SkillData p_skillData, RuneType p_type)
    {
        // The localized title is a format string, and the skill's name fills its placeholder.
        m_title.text = string.Format(LocalizationManager.instance.GetString(UnlockKey.UNLOCK_CHARACTER_RUNE.ToString(), false), p_skillData.skillname);

        m_name.text = p_skillData.rune_name;
        m_desc.text = p_skillData.rune_des;

        playSoundName = SOUNDFX_PLAYER_SKILL_UNLOCK;

        // The rune icon name is the RuneType name appended to the "rune_" prefix.
        SetInfoData(UnlockKey.UNLOCK_CHARACTER_RUNE, p_type.ToString());

        //trigger tutorial
        if (p_skillData.rune_type != RuneType.none)
        {
            hasTutorial = true;
        }

        //Turn off the help tip
        PlayerPrefs.SetInt(string.Format(TipManager.instance.KEY_TIP_RUNE_NEW, p_skillData.id), 0);
        TipManager.instance.ForceOpenRuneTip();
    }

    public void Setup(PartnerData p_partnerData, bool isFirstSumon = true)
    {
        string skillIcon = string.Empty;

        // Partner pop-ups use a fixed name size. The other setups leave it as it is.
        m_name.fontSize = 42;

        // title
        m_title.text = LocalizationManager.instance.GetString(UnlockKey.UNLOCK_PARTNER_SKILL.ToString(), false);

        //name
        if (isFirstSumon)
        {
            m_name.text = p_partnerData.skill1name;
            m_desc.text = p_partnerData.skill1des;
            skillIcon = p_partnerData.skill1icon;
        }
        else {
            m_name.text = p_partnerData.skill2name;
            m_desc.text = p_partnerData.skill2des;
            skillIcon = p_partnerData.skill2icon;
        }

        playSoundName = SOUNDFX_PARTNER_SKILL_UNLOCK;

        SetInfoData(UnlockKey.UNLOCK_PARTNER_SKILL, skillIcon);
    }

    private void SetInfoData(UnlockKey p_type, string p_iconName)
    {
        // Every pop-up joins the list as it is set up, so the list order is the order they are
        // shown.
        UIManager.instance.unlockUiList.Add(this);

        // Stays hidden until ApplyUI finds it at the front of the list.
        gameObject.SetActive(false);

        string iconPath = string.Empty;
        switch (p_type)
        {
            case UnlockKey.UNLOCK_CHARACTER_SKILL:
                iconPath = SKILL_ICON_PATH;
                // Each kind of icon gets its own fixed display size before the sprite is set.
                currentIcon.rectTransform.sizeDelta = new Vector2(125.0f, 128.0f);
                break;
            case UnlockKey.UNLOCK_CHARACTER_RUNE:
                currentIcon.rectTransform.sizeDelta = new Vector2(120.0f, 120.0f);
                iconPath = RUNE_ICON_PATH;
                break;
            case UnlockKey.UNLOCK_PARTNER_SKILL:
                currentIcon.rectTransform.sizeDelta = new Vector2(90.0f, 90.0f);
                iconPath = PARTNER_ICON_PATH;
                break;
        }

        LoadGameObject<Transform>(iconPath + p_iconName, delegate (Transform icon)
        {
            if (null != icon)
            {
                currentIcon.gameObject.SetActive(true);
                // Only the sprite is used; the loaded object is then hidden.
                currentIcon.sprite = icon.GetComponent<Image>().sprite;
                icon.gameObject.SetActive(false);

                Timing.RunCoroutine(ApplyUI());
            }
            else
            {
                Debug.LogError("Can't load icon from:" + iconPath + p_iconName);
                // A missing icon closes the pop-up and takes it out of unlockUiList, so the
                // pop-ups queued after it still show.
                UIManager.instance.unlockUiList.Remove(this);
                OnClickCloseBtn();
            }
        });
    }

    public void AnimPlay()
    {
        animator.Play(HASH_SHOW);
    }

    public void OnClickConfirmBtn()
    {
        if (isClick)
        {
            return;
        }
        isClick = true;

        // Removes index 0, which is this pop-up, because ApplyUI showed it only after it reached
        // the front.
        UIManager.instance.unlockUiList.RemoveAt(0);

        // Confirm closes with a fade, but the plain close path keeps the default effect.
        transferEffect = UIManager.TransferEffect.FADE;
        OnClickCloseBtn();
    }

    private IEnumerator<float> ApplyUI()
    {
        while (true)
        {
            // Checks every half second until earlier pop-ups have confirmed and left the list.
            if (UIManager.instance.unlockUiList[0] == this)
            {
                break;
            }
            yield return Timing.WaitForSeconds(0.5f);
        }

        UpdateDescBg();

        gameObject.SetActive(true);
        animator.Play(HASH_SHOW);

        SoundManager.instance.PlaySound(playSoundName);
    }

    private void UpdateDescBg()
    {
        int maxStringCount = m_desc.text.Length;
        // Text taller than one row (32) takes the two-row layout.
        float textHeight = (int)m_desc.preferredHeight;
        float calcPixelBgWidth = 0.0f;

        if (textHeight > DESC_ROW_HEIGHT)
        {
            // For example, 26 characters give 41 times 6, a width of 246, for the second row's
            // background.
            calcPixelBgWidth = DESC_BG_WIDTH * (maxStringCount - DESC_ROW_MAX);
            descBgs[0].gameObject.SetActive(true);
            descBgs[1].gameObject.SetActive(true);
            descBgs[1].rectTransform.sizeDelta = new Vector2(calcPixelBgWidth, DESC_BG_HEIGHT);
        }
        else
        {
            // For example, 10 characters give a width of 410.
            calcPixelBgWidth = DESC_BG_WIDTH * maxStringCount;
            descBgs[2].gameObject.SetActive(true);
            descBgs[2].rectTransform.sizeDelta = new Vector2(calcPixelBgWidth, DESC_BG_HEIGHT); ;
        }
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        if (hasTutorial)
        {
            // SKILL_BTN comes first, and SKILL_RUNE starts only after SKILL_BTN is complete.
            if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.SKILL_BTN))
            {
                Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.SKILL_BTN));
            }
            else if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.SKILL_RUNE))
            {
                Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.SKILL_RUNE));
            }
        }

        base.OnClickCloseBtn();
    }
}
