/*
 * Drives one battle skill button from outside calls. SetSkillData stores the skill and shows a
 * lock until the current character reaches the base skill's unlock level. SetTpCount and
 * SetInteractable enable the button when TP covers the cost, EnableSkillChain forces it on, and
 * EnableCooldown runs a countdown that masks and disables it. All of these end in SetHighlight,
 * which acts only when button.interactable actually changes and may then play a short highlight
 * flash. A click plays a sound and sends MenuUiClickSkillBtn with the given index.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleSkillButton : MonoBehaviour
{
	const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";
	const string MENUUI_SKILL_UNLOCKLV = "MENUUI_SKILL_UNLOCKLV";

	public Button button;
	public Image imageColddownMask;
	public Image imageHighlight;
	public Text textCoolDown;
	public bool isCooldown;
	public GameObject goLock;
	public Text textUnlockLv;

	private bool isFadingHighlight;
	private SkillData firstSkillData;
	private SkillData skillData;
	private int tpCount = 0;
	private bool isSkillChain;
	private float waitTime;
	private CoroutineHandle coroutineHandleCooldown;
	private Color tmpHighlightColor = Color.white;

	void OnDestroy()
	{
		Timing.KillCoroutines(coroutineHandleCooldown);
	}

	public void SetFirstSkillData(int skillid)
	{
		// The entry with rune_type none is looked up once and cached, so later calls reuse it even
		// when given a different skillid.
		if (firstSkillData == null)
		{
			SkillTable table = TableManager.instance.GetLoadedTable<SkillTable>("skill");
			List<SkillData> skillDataList = table.GetSkillDataList(ZalvanoPlayerData.instance.CurrentCharacterID, skillid);
			firstSkillData = skillDataList.Find((x) => { return x.rune_type == RuneType.none; });
		}

		if (ZalvanoPlayerData.instance.GetCurrentCharacterData().Level < firstSkillData.unlocklv)
		{
			textUnlockLv.text = string.Format(LocalizationManager.instance.GetString(MENUUI_SKILL_UNLOCKLV), firstSkillData.unlocklv);
			goLock.SetActive(true);
		}
		else
		{
			goLock.SetActive(false);
		}
	}

	public void SetSkillData(SkillData data)
	{
		skillData = data;
		SetFirstSkillData(skillData.skillid);
	}

	/// <summary>
	/// 根據skillData取當前的可否施放的狀態
	/// </summary>
	public void SetInteractable(bool enable)
	{
		// 還沒初始化的狀態
		if (skillData == null)
			return;

		if (!isCooldown)
		{
			if (enable)
			{
				// SetInteractable passes isHighlight as false, so enabling the button here does
				// not flash, unlike enabling through SetTpCount.
				if (tpCount >= skillData.cost)
					SetHighlight(true, false);
				else
					SetHighlight(false);
			}
			else
			{
				SetHighlight(false);
			}
		}
	}

	/// <summary>
	/// 更新按鈕亮灰
	/// </summary>
	/// <param name="count">當前技點</param>
	public void SetTpCount(int count)
	{
		// 還沒初始化的狀態
		if (skillData == null)
			return;

		tpCount = count;
		// During a skill chain the TP count is still recorded, but the button state is left alone.
		if (!isCooldown && !isSkillChain)
		{
			if (tpCount >= skillData.cost)
				SetHighlight(true);
			else
				SetHighlight(false);
		}
	}

	/// <summary>
	/// 啟用技能連攜狀態
	/// </summary>
	public void EnableSkillChain(bool enable)
	{
		isSkillChain = enable;
		if (isSkillChain)
		{
			// A chain hides the cooldown mask and enables the button even during cooldown. The
			// cooldown coroutine keeps counting underneath, and when the chain ends the mask
			// returns.
			imageColddownMask.gameObject.SetActive(false);
			SetHighlight(true);
		}
		else
		{
			if (isCooldown)
			{
				imageColddownMask.gameObject.SetActive(true);
				SetHighlight(false);
			}
			else
			{
				// Off the chain the button follows the TP count again.
				SetTpCount(tpCount);
			}
		}
	}

	public void EnableCooldown()
	{
		coroutineHandleCooldown = Timing.RunCoroutine(StartCooldown());
	}

	public void SubCooldownTime(float sec)
	{
		// Shortening waitTime makes the countdown loop end sooner. A value at or below zero ends
		// it on the next check.
		waitTime -= sec;
	}

	IEnumerator<float> StartCooldown()
	{
		isCooldown = true;
		imageColddownMask.gameObject.SetActive(true);
		textCoolDown.gameObject.SetActive(true);
		SetHighlight(false);

		imageColddownMask.fillAmount = 1.0f;
		waitTime = skillData.battleCd;
		while (waitTime > 0)
		{
			// do not update alpha when skill chain
			if (!isSkillChain)
				imageColddownMask.fillAmount = waitTime / skillData.battleCd;

			// Example: 3.4 seconds shows (int)(3.9) = 3, 0.46 rounds to 0.5, and anything under
			// 0.1 shows 0.0.
			if (waitTime >= 1)
			{
				textCoolDown.text = ((int)(waitTime + 0.5f)).ToString();
			}
			else if (waitTime >= 0.1f)
			{
				textCoolDown.text = System.Math.Round(waitTime, 1).ToString();
			}
			else
			{
				textCoolDown.text = "0.0";
			}

			waitTime -= Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}

		isCooldown = false;
		imageColddownMask.gameObject.SetActive(false);
		textCoolDown.gameObject.SetActive(false);

		if (tpCount >= skillData.cost)
			SetHighlight(true);
		else
			SetHighlight(false);
	}

	/// <summary>
	/// 切換高亮效果
	/// </summary>
	/// <param name="enable">是否啟用技能</param>
	/// <param name="isHighlight">切換技能時是否需要高亮效果</param>
	void SetHighlight(bool enable, bool isHighlight = true)
	{
		// Calls that do not change the state do nothing, so repeated TP updates never restart the
		// flash.
		if (button.interactable != enable)
		{
			button.interactable = enable;
			if (enable && isHighlight)
				Timing.RunCoroutine(StartFadeAlpha(enable));
		}
	}

	IEnumerator<float> StartFadeAlpha (bool enable)
	{
		// While a fade is running, a new one is refused, so two tweens never write the alpha at
		// once.
		if (isFadingHighlight)
			yield break;

		isFadingHighlight = true;
		if (enable)
		{
			// The highlight rises from its current alpha to 1 over 0.13 seconds, holds briefly,
			// then falls back to 0. The waits are slightly longer than the tweens so each tween
			// finishes before the next one starts.
			LeanTween.value(gameObject, OnTweenValue, imageHighlight.color.a, 1, 0.13f);
			yield return Timing.WaitForSeconds(0.17f);

			LeanTween.value(gameObject, OnTweenValue, 1, 0, 0.13f);
			yield return Timing.WaitForSeconds(0.131f);
		}
		else
		{
			LeanTween.value(gameObject, OnTweenValue, imageHighlight.color.a, 0, 0.13f);
			yield return Timing.WaitForSeconds(0.131f);
		}
		isFadingHighlight = false;
	}

	void OnTweenValue (float value)
	{
		tmpHighlightColor.a = value;
		imageHighlight.color = tmpHighlightColor;
	}

	public void OnClickSkillBtn(int index)
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		EventManager.instance.SendEvent(EventManager.EventID.MenuUiClickSkillBtn, index);
	}
}
