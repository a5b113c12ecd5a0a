/*
 * Extends the mob health bar for bosses whose health is split into stacked bars, each an equal
 * share of total hp. The sliders show the bar on top, a background image shows the color of the
 * bar below it, and text counts the bars left beneath. Bar colors cycle through three fill sprites
 * by bar index.
 */
using UnityEngine.UI;

public class BattleBossHpSlider : BattleMobHpSlider
{
	public Text textBossHpBarNum;

	public Image slider_0_img;

	public Image slider_1_img;

	public Image fake_silderImg;

	public UnityEngine.Sprite[] fillImgs;

	public UnityEngine.Sprite[] TweenfillImgs;

	private int maxBarNum;

	private int nowBarNum;

	private int FilledIdx;

	protected override void OnUpdateEnemyHp(params object[] args)
	{
		bool isActive = (bool)args[0];
		BattleMobData battleMobData = null;
		if (isActive)
		{
			battleMobData = (BattleMobData)args[1];
		}
		// The short-circuit keeps battleMobData from being read when it is null. An hpbarNum of -1
		// means a single bar with no count text.
		if (isActive && battleMobData.mobHpBarType == mobHpBarType)
		{
			isActive = true;
			int hpbarNum = battleMobData.hpbarNum;
			if (hpbarNum == -1)
			{
				maxBarNum = 1;
				textBossHpBarNum.text = string.Empty;
			}
			else
			{
				maxBarNum = hpbarNum;
			}
		}
		else
		{
			isActive = false;
		}
		base.gameObject.SetActive(isActive);
		if (isActive)
		{
			int currentHp = battleMobData.currentHp;
			int hp = battleMobData.hp;
			currentHp = ((currentHp >= 0) ? currentHp : 0);
			textHp.text = currentHp.ToString();
			// Example: hp 3000 over 3 bars gives 1000 per bar. At currentHp 2500, nowBarNum is 2
			// and the front bar shows 0.5; at 3000 or 2000 the front bar is full over 2 or 1 bars.
			int hpPerBar = hp / maxBarNum;
			nowBarNum = UnityEngine.Mathf.Clamp((currentHp - 1) / hpPerBar, 0, maxBarNum - 1);
			ConfirmFillImg();
			float barFill = (float)(currentHp - nowBarNum * hpPerBar) / hpPerBar;
			slider_0.value = barFill;
			LeanTween.cancel(slider_1.gameObject);
			// When the front fill rose, as on crossing from 0.1 on one bar to 0.8 on the next, the
			// trail restarts from full and tweens down to the new fill.
			if (barFill >= slider_1.value)
			{
				slider_1.value = 1f;
			}
			LeanTween.value(slider_1.gameObject, OnTweenSlider, slider_1.value, barFill, fillSpeed);
			imageElement.sprite = spriteElement[(int)(battleMobData.element + 1)];
			textEnemyName.text = "Lv." + battleMobData.level + "  " + battleMobData.mobname;
			int levelGap = battleMobData.level - ZalvanoPlayerData.instance.GetCurrentCharacterData().Level;
			if (levelGap >= 8)
			{
				textEnemyName.color = COLOR_LEVELGAP_8;
			}
			else if (levelGap >= 4)
			{
				textEnemyName.color = COLOR_LEVELGAP_4;
			}
			else
			{
				textEnemyName.color = UnityEngine.Color.white;
			}
		}
		else
		{
			LeanTween.cancel(slider_1.gameObject);
			slider_0.value = 1f;
			slider_1.value = 1f;
			// The background image is shown again here because ConfirmFillImg hides it on the last
			// bar.
			fake_silderImg.gameObject.SetActive(true);
		}
	}

	private void ConfirmFillImg()
	{
		// Bar 0 is the last one, so it hides the background image and count text. For example,
		// nowBarNum 4 picks sprite 1 and shows sprite 0 of bar 3 behind it.
		if (nowBarNum > 0)
		{
			FilledIdx = nowBarNum % 3;
			slider_0_img.sprite = fillImgs[FilledIdx];
			slider_1_img.sprite = TweenfillImgs[FilledIdx];
			if (FilledIdx == 0)
			{
				fake_silderImg.sprite = fillImgs[fillImgs.Length - 1];
			}
			else
			{
				fake_silderImg.sprite = fillImgs[FilledIdx - 1];
			}
			textBossHpBarNum.text = 'x' + nowBarNum.ToString();
		}
		else
		{
			fake_silderImg.gameObject.SetActive(false);
			slider_0_img.sprite = fillImgs[0];
			slider_1_img.sprite = TweenfillImgs[0];
			textBossHpBarNum.text = string.Empty;
		}
	}

	private void OnTweenSlider(float value)
	{
		slider_1.value = value;
	}
}
