/*
 * Chest pickup built on the coin dropout: setup only re-enables the child Animator, and on arrival
 * it plays the pickup sound, enables the ads button and hides its parent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChestDropout : CoinDropout
{
    public override void Setup(long getSP, GameObjectPoolData goData)
    {
        Animator animator = GetComponentInChildren<Animator>();
        animator.enabled = true;
    }

    protected override void DestroyGameObject() 
    {
        if (isDestroyed)
            return;

        SoundManager.instance.PlaySound(SOUNDFX_GET_SP);
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableAdsBtn);
        transform.parent.gameObject.SetActive(false);        
    }
}
