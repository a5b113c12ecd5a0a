using MovementEffects;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hides or destroys its GameObject delayTime seconds after each enable.
/// </summary>
public class AutoDestroyGameObject : MonoBehaviour
{
	public float delayTime;

	public bool onlyDisable = true;

	private CoroutineHandle coroutineDisable;

	private void OnEnable()
	{
		if (onlyDisable)
		{
			// The object is only disabled, so it can be reused; each re-enable stops the last timer
			// and starts a new one.
			Timing.KillCoroutines(coroutineDisable);
			coroutineDisable = Timing.RunCoroutine(StartDisable());
		}
		else
		{
			// Delayed Destroy removes the object for good, so this path runs only once.
			UnityEngine.Object.Destroy(base.gameObject, delayTime);
		}
	}

	private IEnumerator<float> StartDisable()
	{
		yield return Timing.WaitForSeconds(delayTime);
		base.gameObject.SetActive(false);
	}
}
