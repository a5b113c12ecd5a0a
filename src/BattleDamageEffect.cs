/*
 * Shows a pooled floating damage number. Setup writes the value, picks a font by element and
 * starts the normal or critical clip, and an animation event later frees the pool slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleDamageEffect : MonoBehaviour
{
	static readonly int HASH_ANIM_DAMAGE_EFFECT = Animator.StringToHash("anim_damage_effect");
	static readonly int HASH_ANIM_DAMAGE_EFFECT_CRI = Animator.StringToHash("anim_damage_effect_cri");

	public Animator animator;
	public Text textDamage;
	public Font[] listNumberFont;

	GameObjectPoolData goData;

	/// <summary>
	/// The element's enum value indexes listNumberFont directly, so the array needs an entry at
	/// every element index used, plus index 5 for none.
	/// </summary>
	public void Setup(GameObjectPoolData goData, int damage, bool isCri, ZalvanoElement element)
	{
		this.goData = goData;
		textDamage.text = damage.ToString();

		if(element == ZalvanoElement.none)
		{
			textDamage.font = listNumberFont[5];
		}
		else
		{
			textDamage.font = listNumberFont[(int)element];
		}

		if(isCri)
		{
			animator.Play(HASH_ANIM_DAMAGE_EFFECT_CRI, 0, 0f);
		}
		else
		{
			animator.Play(HASH_ANIM_DAMAGE_EFFECT, 0, 0f);
		}
	}

	/// <summary>
	/// Frees the slot by moving the object off screen; it stays active.
	/// </summary>
	public void OnAnimEventDestroy()
	{
		GameObjectPoolManager.instance.HideGameObject(goData);
	}
}
