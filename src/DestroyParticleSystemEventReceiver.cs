/*
 * Stops and destroys this particle object when a DestroyParticle event names it. It listens only
 * while the component is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class DestroyParticleSystemEventReceiver : MonoBehaviour
{
    void OnEnable()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.DestroyParticle, OnDestroyParticle);
    }

    void OnDisable()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.DestroyParticle, OnDestroyParticle);
    }

    void OnDestroyParticle(params object[] args)
    {
        // Matching is by GameObject name, so all objects with that name react. Destruction follows
        // one second after stopping.
        if (args[0].ToString() == this.gameObject.name)
        {
            this.GetComponent<ParticleSystem>().Stop(true);
            GameObject.Destroy(this.gameObject, 1);
        }
    }
}
