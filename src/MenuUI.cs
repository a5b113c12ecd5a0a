/*
 * Toggles main-menu sub-screens through UIManager with fades. A handler whose screen field is null
 * closes every tracked screen and, for character and story, opens a prefab. A handler whose field
 * is set closes the current UI and clears the field. OnClickCharacter opens the skill enhance
 * prefab and tracks it in uiSkillEnhance, so it shares one toggle state with OnClickSkill.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuUI : MonoBehaviour {
    
    private GameObject	uiCharacter;
    private GameObject	uiSkillEnhance;
    private GameObject	uiEquip;
    private GameObject	uiStory;
    private GameObject	uiShop;
    private GameObject	uiSetting;


    // Use this for initialization
    void Start () {
    }

    /// <summary>
    /// Closes every sub-screen, including those whose reference is null, and forgets them.
    /// </summary>
    void CloseAllSubMenuUI()
    {
        UIManager.instance.CloseUI(uiCharacter, null, UIManager.TransferEffect.FADE);
        UIManager.instance.CloseUI(uiSkillEnhance, null, UIManager.TransferEffect.FADE);
        UIManager.instance.CloseUI(uiEquip, null, UIManager.TransferEffect.FADE);
        UIManager.instance.CloseUI(uiStory, null, UIManager.TransferEffect.FADE);
        UIManager.instance.CloseUI(uiShop, null, UIManager.TransferEffect.FADE);
        UIManager.instance.CloseUI(uiSetting, null, UIManager.TransferEffect.FADE);
        uiCharacter = uiSkillEnhance = uiEquip = uiStory = uiShop = uiSetting = null;
    }


    public void OnClickCharacter()
    {
        if (uiSkillEnhance == null)
        {
            CloseAllSubMenuUI();
            // Only this callback sets the field, so the screen counts as open only once OpenUI has
            // invoked it.
            UIManager.instance.OpenUI<Transform>("UI/ui_skill_enhance", delegate (Transform ui)
            {
                uiSkillEnhance = ui.gameObject;
            }, UIManager.TransferEffect.FADE);
        }
        else
        {
            // Closes UIManager's current UI rather than the tracked object, so this relies on the
            // skill screen being the current one.
            UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
            uiSkillEnhance = null;
        }
    }

    public void OnClickSkill()
    {
        if (uiSkillEnhance == null)
        {
            CloseAllSubMenuUI();
        }
        else
        {
            UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
            uiSkillEnhance = null;
        }

    }

    public void OnClickEquip()
    {
        if (uiEquip == null)
        {
            CloseAllSubMenuUI();
        }
        else
        {
            UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
            uiEquip = null;
        }
    }

    public void OnClickStory()
    {
        if (uiStory == null)
        {
            CloseAllSubMenuUI();
            // The story button opens the story selection screen and tracks the GameObject of its
            // SelectStoryMenuUI component.
            UIManager.instance.OpenUI<SelectStoryMenuUI>("UI/ui_menu_select_story", delegate (SelectStoryMenuUI comp) {
                uiStory = comp.gameObject;
            }, UIManager.TransferEffect.FADE);
        }
        else
        {
            // Same rule as the character toggle: the story screen must be UIManager's current UI
            // for this to close it.
            UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
            uiStory = null;
        }
    }

    public void OnClickShop()
    {
        if (uiShop == null)
        {
            CloseAllSubMenuUI();
        }
        else
        {
            UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
            uiShop = null;
        }
    }
    
    public void OnClickSetting()
    {
    }
    
}
