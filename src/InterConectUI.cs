/*
 * Plays the closing animation on this UI's Animator before the base close behavior runs.
 */
using UnityEngine;

public class InterConectUI : ZalvanoUIBase
{
	private static readonly int HASH_ANIM_END = Animator.StringToHash("anim_ui_inter_conect_end");

	private Animator animator;

	public void OnEnable()
	{
		animator = base.GetComponent<Animator>();
	}

	public override void OnClickCloseBtn()
	{
		animator.Play(HASH_ANIM_END);
		base.OnClickCloseBtn();
	}
}
