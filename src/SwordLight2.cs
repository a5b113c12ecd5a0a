/*
 * Forwards animation events: it plays a named sound or sends PlayParticle with the particle name.
 */
using UnityEngine;

public class SwordLight2 : MonoBehaviour
{
    public void OnAnimPlaySound(string soundName)
    {
        SoundManager.instance.PlaySound(soundName);
    }

    public void OnAnimPlayParticle(string particleName)
    {
        EventManager.instance.SendEvent(EventManager.EventID.PlayParticle, particleName);
    }
}
