/*
 * Item pickup built on the coin dropout: setup re-enables the child Animator, and on arrival it
 * always plays the pickup sound and hides its parent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ItemDropout : CoinDropout
{
    public override void Setup(long getSP, GameObjectPoolData goData)
    {
        Animator animator = GetComponentInChildren<Animator>();
        animator.enabled = true;
    }

    protected override void DestroyGameObject()
    {
        SoundManager.instance.PlaySound(SOUNDFX_GET_SP);
        transform.parent.gameObject.SetActive(false);
    }
}
