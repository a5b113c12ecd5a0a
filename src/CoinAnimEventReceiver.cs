/*
 * Plays a named sound through SoundManager when an animation event calls it.
 */
using UnityEngine;

public class CoinAnimEventReceiver : MonoBehaviour
{
	public void OnAnimPlaySound(string soundName)
	{
		SoundManager.instance.PlaySound(soundName);
	}
}
