/*
 * Shows a pooled weak or resist icon for an attack element against a mob element, chosen by
 * BattleFormula.ElementInhibit. The icon releases itself through an animation event.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleElementInhabitEffect : MonoBehaviour
{
	static readonly int HASH_ANIM_DAMAGE_EFFECT = Animator.StringToHash("anim_battle_element_inhabit");

	public Animator animator;
	public Image image;

	public Sprite[] listSpriteWeak;
	public Sprite[] listSpriteReduce;

	GameObjectPoolData goData;

	public void Setup(GameObjectPoolData goData, ZalvanoElement atkElement, ZalvanoElement mobElement)
	{
		this.goData = goData;

		float mult = BattleFormula.ElementInhibit(atkElement, mobElement);

		// Exact comparison works because ElementInhibit returns only the literals 1.5, 0.5 or 1. A
		// neutral pairing skips the animation and releases the slot at once.
		if(mult == 1.5f)
		{
			image.sprite = listSpriteWeak[(int)atkElement];
			animator.Play(HASH_ANIM_DAMAGE_EFFECT);
		}
		else if(mult == 0.5f)
		{
			image.sprite = listSpriteReduce[(int)atkElement];
			animator.Play(HASH_ANIM_DAMAGE_EFFECT);
		}
		else
		{
			OnAnimEventDestroy();
		}
	}

	public void OnAnimEventDestroy()
	{
		GameObjectPoolManager.instance.DisableGameObject(goData);
	}

}
