/*
 * Shows a weapon's skill name with a shortened description, and the full text in the info window
 * while the button is held. Setup either switches to the empty-skill background or fills the
 * texts. Press-down sends the full description once per hold, and release hides the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponSkillDesc : MonoBehaviour
{

    /// <summary>
    /// Descriptions longer than this are cut to this many characters and followed by "...".
    /// </summary>
    private const int DESC_MAX_LENGTH = 11;

    public Image img_bg;
    public Image img_bgNoneSkill;
    public Text text_skill1Name;
    public Text text_skill1Desc;

    string descFull;
    string descCut;
    bool hasSkill, isDown;

    public void Setup(bool p_HasSkill, string skillName = "", string skillDesc = "")
    {
        hasSkill = p_HasSkill;
        if (!hasSkill)
        {
            img_bg.enabled = false;
            img_bgNoneSkill.gameObject.SetActive(true);
            text_skill1Name.text = string.Empty;
            text_skill1Desc.text = string.Empty;

            descFull = string.Empty;
            descCut = string.Empty;
        }
        else
        {
            img_bg.enabled = true;
            img_bgNoneSkill.gameObject.SetActive(false);

            descFull = skillDesc;
            if (skillDesc.Length > DESC_MAX_LENGTH)
            {
                // For example, a 15-character description shows its first 11 characters and then
                // "...". Backslashes are removed only from the shortened text, not from descFull.
                descCut = string.Format("{0}{1}", skillDesc.Substring(0, DESC_MAX_LENGTH), "...").Replace("\\", string.Empty);
            }
            else {
                descCut = descFull;
            }

            text_skill1Name.text = skillName;
            text_skill1Desc.text = descCut;
        }
    }

    public void OnSkillBtnPressDown()
    {
        if (!hasSkill)
        {
            return;
        }

        if (isDown)
        {
            return;
        }

        isDown = true;

        // The info window gets the full text, not the shortened one shown on the button.
        EventManager.instance.SendEvent(EventManager.EventID.ActiveWeaponUIInfoWindow, true, text_skill1Name.text, descFull);
    }

    public void OnkillBtnPressUp()
    {
        isDown = false;
        EventManager.instance.SendEvent(EventManager.EventID.ActiveWeaponUIInfoWindow, false);
    }
}
