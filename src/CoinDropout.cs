/*
 * Flies a pooled coin to coinFlyTarget, then reports its SP and hands the object back to the pool.
 * Setup stores the amount and pool entry, and FlyToTarget starts the tween whose completion calls
 * DestroyGameObject, which subclasses override.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinDropout : MonoBehaviour
{
    public Transform coinFlyTarget;

    protected const string SOUNDFX_GET_SP = "get_sp";
    protected long sp;
    protected bool isDestroyed = false;

    private GameObjectPoolData goData;

    /// <summary>
    /// Static, so all coins share one count; spSoundCounterMod must be nonzero, e.g. 3 plays the
    /// sound on the 3rd, 6th, ... pickup.
    /// </summary>
    protected static int playSoundCounter = 0;

    private void OnDestroy()
    {
        isDestroyed = true;
    }

    public virtual void Setup(long getSP, GameObjectPoolData goData)
    {
        sp = getSP;
        this.goData = goData;
    }

    public virtual void FlyToTarget()
    {
        GetComponent<Animator>().enabled = false;
        LeanTween.move(gameObject, coinFlyTarget.position, Random.Range(0.3f, 1.3f)).setEase(LeanTweenType.easeInQuart).setOnComplete(DestroyGameObject);
    }

    protected virtual void DestroyGameObject()
    {
        if (isDestroyed)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
            return;
        }

        playSoundCounter++;
        if (playSoundCounter % ZalvanoDefineScriptableObject.instance.spSoundCounterMod == 0)
        {
            SoundManager.instance.PlaySound(SOUNDFX_GET_SP);
        }
        
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp, sp);
        GameObjectPoolManager.instance.HideGameObject(goData);
    }
}
