/*
 * Shows one skill slot of the current character and lets the player pick a rune for it. Setup
 * reads the character's chosen skill id for the slot and walks five entries from the skill table;
 * entries with a rune fill button index-1, so rune entries sit at list positions 1 to 4, and an
 * entry without a rune is remembered as currentNoRuneID. When no id is chosen the rune buttons are
 * drawn locked; otherwise they are wired to OnClickRuneBtn and the chosen rune is highlighted.
 * OnClickRuneBtn writes the choice back to the character data, logs it, updates auto TP
 * regeneration for skill 2 and broadcasts UpdateSkillRune.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SkillInfoItemUI : MonoBehaviour
{
  public SkillInfoUIRuneButton[] listBtnRune = new SkillInfoUIRuneButton[4];
  public Text[] listTextRuneName = new Text[4];
  /// <summary>
  /// All three sprite arrays are indexed by (int)rune_type, with five entries each.
  /// </summary>
  public Sprite[] spriteRuneImageMini = new Sprite[5];
  public Sprite[] spriteRuneImageNormal = new Sprite[5];
  public Sprite[] spriteRuneImageSelected = new Sprite[5];
  public Image imageRuneGroup;
  public Image imageRune;
  public Text textLocked;
  public GameObject itemDesGroup;
  public Text textSkillName;
  public Text textSkillDes;
  public Text textRuneDes;
  private ZalvanoCharacterData zalvanoCharacterData;
  private SkillTable skillTable;
  private int currentSkillID;
  private int currentNoRuneID;
  /// <summary>
  /// -1 means no rune button is selected; otherwise it is a button index matching SkillData.slot.
  /// </summary>
  private int currentBtnIndex = -1;

  public void Setup(int skillIndex)
  {
    this.gameObject.SetActive(true);
    this.zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
    this.skillTable = TableManager.instance.GetLoadedTable<SkillTable>("skill");
    // A stored id of 0 means no variant has been chosen for this slot yet.
    int selectedId = this.zalvanoCharacterData.CurrentSkillRuneList[skillIndex];
    List<SkillData> skillDataList = this.skillTable.GetSkillDataList(ZalvanoPlayerData.instance.CurrentCharacterID, skillIndex);
    if (selectedId == 0)
    {
      SkillData unlockSkillData = this.skillTable.GetUnlockSkillData(ZalvanoPlayerData.instance.CurrentCharacterID, skillIndex);
      // The locked message only appears below the slot's unlock level; at or above it the
      // description group and locked text keep whatever state they already had.
      if (this.zalvanoCharacterData.Level < unlockSkillData.unlocklv)
      {
        this.itemDesGroup.SetActive(false);
        this.textLocked.gameObject.SetActive(true);
        this.textLocked.text = string.Format("{0}級解鎖", unlockSkillData.unlocklv);
      }
      for (int index = 0; index < 5; ++index)
      {
        SkillData skillData = skillDataList[index];
        if (skillData.rune_type != RuneType.none)
        {
          int runeType = (int) skillData.rune_type;
          // This Setup overload is given no index, id or callback, so these buttons are not wired
          // to OnClickRuneBtn and only show the unlock level.
          this.listBtnRune[index - 1].Setup(this.spriteRuneImageNormal[runeType], this.spriteRuneImageSelected[runeType]);
          this.listBtnRune[index - 1].SetLock(true);
          this.listTextRuneName[index - 1].text = string.Format("{0}級解鎖", skillData.unlocklv);
        }
      }
    }
    else
    {
      SkillData selectedSkillData = this.skillTable.GetSkillData(selectedId);
      this.currentSkillID = selectedSkillData.skillid;
      // The chosen variant's slot becomes the selected button index, used at the end of Setup to
      // highlight that button.
      this.currentBtnIndex = selectedSkillData.slot;
      this.itemDesGroup.SetActive(true);
      this.textLocked.gameObject.SetActive(false);
      for (int index = 0; index < 5; ++index)
      {
        SkillData skillData = skillDataList[index];
        if (skillData.rune_type == RuneType.none)
        {
          // Remembered so that deselecting a rune can revert the slot to the variant without a
          // rune.
          this.currentNoRuneID = skillData.id;
        }
        else
        {
          SkillInfoUIRuneButton listBtnRune = this.listBtnRune[index - 1];
          int runeType = (int) skillData.rune_type;
          listBtnRune.Setup(index - 1, skillData.id, new SkillInfoUIRuneButton.Callback(this.OnClickRuneBtn), this.spriteRuneImageNormal[runeType], this.spriteRuneImageSelected[runeType]);
          // Example: at character level 5, a rune with unlocklv 10 shows the level text instead of
          // its name and is locked.
          if (this.zalvanoCharacterData.Level < skillData.unlocklv)
          {
            listBtnRune.SetLock(true);
            this.listTextRuneName[index - 1].text = string.Format("{0}級解鎖", skillData.unlocklv);
          }
          else
          {
            listBtnRune.SetLock(false);
            this.listTextRuneName[index - 1].text = skillData.rune_name;
          }
        }
      }
      this.textSkillName.text = selectedSkillData.skillname;
      this.textSkillDes.text = selectedSkillData.skill_des;
      this.SetupSkillInfo(selectedId);
      // A chosen variant without a rune leaves every button unselected.
      if (selectedSkillData.rune_type != RuneType.none)
        this.listBtnRune[this.currentBtnIndex].SetSelect(true);
    }
  }

  private void SetupSkillInfo(int id)
  {
    // Id 0 clears the rune icon, its frame and the rune description.
    if (id == 0)
    {
      this.imageRuneGroup.color = UnityEngine.Color.clear;
      this.imageRune.color = UnityEngine.Color.clear;
      this.textRuneDes.text = null;
    }
    else
    {
      SkillData skillData = this.skillTable.GetSkillData(id);
      if (skillData.rune_type == RuneType.none)
      {
        this.imageRuneGroup.color = UnityEngine.Color.clear;
        this.imageRune.color = UnityEngine.Color.clear;
      }
      else
      {
        // The info panel uses the mini sprite set, while the buttons use the normal and selected
        // sets.
        this.imageRune.sprite = this.spriteRuneImageMini[(int) skillData.rune_type];
        this.imageRuneGroup.color = UnityEngine.Color.white;
        this.imageRune.color = UnityEngine.Color.white;
      }
      this.textRuneDes.text = skillData.rune_des;
    }
  }

  public void OnClickRuneBtn(int btnIndex, int id)
  {
    // Clicking the selected button again deselects it and stores the no-rune variant; clicking
    // another one clears every button and selects only that one.
    if (this.currentBtnIndex == btnIndex)
    {
      this.currentBtnIndex = -1;
      this.listBtnRune[btnIndex].SetSelect(false);
      this.SetupSkillInfo(this.currentNoRuneID);
      this.zalvanoCharacterData.CurrentSkillRuneList[this.currentSkillID] = this.currentNoRuneID;
      ZalvanoAnalyticsManager.LogSetSkill(this.currentNoRuneID.ToString());
    }
    else
    {
      this.currentBtnIndex = btnIndex;
      for (int index = 0; index < this.listBtnRune.Length; ++index)
        this.listBtnRune[index].SetSelect(false);
      this.listBtnRune[btnIndex].SetSelect(true);
      this.SetupSkillInfo(id);
      this.zalvanoCharacterData.CurrentSkillRuneList[this.currentSkillID] = id;
      ZalvanoAnalyticsManager.LogSetSkill(id.ToString());
    }
    // Reads back the id just stored, so the passive effect and the event reflect the final choice
    // of either branch.
    SkillData skillData = this.skillTable.GetSkillData(this.zalvanoCharacterData.CurrentSkillRuneList[this.currentSkillID]);
    switch (skillData.skillid)
    {
      case 0:
        break;
      case 1:
        break;
      case 2:
        // Only skill 2 has a passive here: its sustain_add_tp rune sets per-second TP regeneration
        // to rune_value cast to int, and any other choice for that skill resets it to 0.
        if (skillData.rune_effect_type == RuneEffectType.sustain_add_tp)
        {
          Debug.LogWarning("每秒恢復1點TP(被動效果): rune_value=" + skillData.rune_value);
          ZalvanoPlayerData.instance.characterAutoRevertTp = (int) skillData.rune_value;
          break;
        }
        Debug.LogWarning("每秒恢復1點TP(被動效果): rune_value=0");
        ZalvanoPlayerData.instance.characterAutoRevertTp = 0;
        break;
      case 3:
        break;
    }
    EventManager.instance.SendEvent(EventManager.EventID.UpdateSkillRune, skillData);
    // The SKILL_RUNE tutorial state is saved after every rune click, whichever branch ran.
    TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.SKILL_RUNE);
  }
}
