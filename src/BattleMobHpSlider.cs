/*
 * Drives a mob's health bar from the UpdateMobHpSlider event and shows it only for mobs whose bar
 * type matches this slider's. Two sliders make a damage trail: on a loss the front slider drops at
 * once while the back one tweens down over fillSpeed seconds, and on a gain both tween up
 * together. The name is tinted by how far the mob's level is above the current character's.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleMobHpSlider : MonoBehaviour
{
	public MobHpBarType mobHpBarType;

	public Text textHp;

	public Slider slider_0;

	public Slider slider_1;

	public Text textEnemyName;

	public Sprite[] spriteElement;

	public Image imageElement;

	public Image imageFill;

	private Material matFill;

	private int tintNameId;

	public float fillSpeed = 0.5f;

	protected readonly Color COLOR_LEVELGAP_4 = new Color(1f, 0.698f, 0.698f);

	protected readonly Color COLOR_LEVELGAP_8 = new Color(1f, 0.498f, 0.498f);

	private void Awake()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.UpdateMobHpSlider, OnUpdateEnemyHp);
		matFill = imageFill.material;
		tintNameId = Shader.PropertyToID("_Color");
	}

	private void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateMobHpSlider, OnUpdateEnemyHp);
	}

	protected virtual void OnUpdateEnemyHp(params object[] args)
	{
		// args[0] says whether a mob is shown; args[1] holds its BattleMobData, and is read only
		// when args[0] is true.
		bool isActive = (bool)args[0];
		BattleMobData battleMobData = null;
		if (isActive)
		{
			battleMobData = (BattleMobData)args[1];
			if (battleMobData.mobHpBarType != mobHpBarType)
			{
				isActive = false;
			}
		}
		if (isActive)
		{
			// Earlier tweens are stopped so they cannot overwrite the values set below.
			LeanTween.cancel(slider_0.gameObject);
			LeanTween.cancel(slider_1.gameObject);
			int currentHp = battleMobData.currentHp;
			int hp = battleMobData.hp;
			currentHp = ((currentHp >= 0) ? currentHp : 0);
			textHp.text = currentHp.ToString();
			// For example, 300 of 1000 hp gives 0.3; if the front slider shows 0.5, it drops to
			// 0.3 and the trail follows.
			float hpFill = (float)currentHp / hp;
			if (hpFill < slider_0.value)
			{
				slider_0.value = hpFill;
				LeanTween.value(slider_1.gameObject, OnTweenSlider_1, slider_1.value, hpFill, fillSpeed);
			}
			else
			{
				LeanTween.value(slider_0.gameObject, OnTweenSlider, slider_0.value, hpFill, fillSpeed);
			}
			imageElement.sprite = spriteElement[(int)(battleMobData.element + 1)];
			textEnemyName.text = "Lv." + battleMobData.level + "  " + battleMobData.mobname;
			int levelGap = battleMobData.level - ZalvanoPlayerData.instance.GetCurrentCharacterData().Level;
			// A gap of 8 or more gets the deeper red, 4 to 7 gets the lighter red, and anything
			// lower stays white.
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
				textEnemyName.color = Color.white;
			}
			base.gameObject.SetActive(value: true);
		}
		else
		{
			LeanTween.cancel(slider_0.gameObject);
			LeanTween.cancel(slider_1.gameObject);
			slider_0.value = 1f;
			slider_1.value = 1f;
			base.gameObject.SetActive(value: false);
		}
	}

	private void OnTweenSlider(float value)
	{
		slider_0.value = value;
		slider_1.value = value;
	}

	private void OnTweenSlider_1(float value)
	{
		slider_1.value = value;
	}

	protected void OnTweenColor(float value)
	{
		matFill.SetColor(tintNameId, new Color(value, value, value));
	}
}
