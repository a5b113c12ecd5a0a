/*
 * Fades a blur image effect in or out when BattleCameraBlur arrives with a bool. Enabling turns
 * the effect on and raises blurSize from 0 to 0.9. Disabling lowers it to 0 and then turns the
 * effect off. Both fades change blurSize by 2 units per second, one step per frame.
 */
using UnityEngine;
using MovementEffects;
using System.Collections.Generic;
using System.Collections;
using UnityStandardAssets.ImageEffects;

public class CameraBlurEventReceiver : MonoBehaviour
{
	public BlurOptimized blurOptimized;
	
	void OnEnable()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleCameraBlur, OnBattleCameraBlur);
	}
	
	void OnDisable()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCameraBlur, OnBattleCameraBlur);
	}
	
	void OnBattleCameraBlur(params object[] args)
	{
		bool isActive = (bool)args[0];
		
		Timing.RunCoroutine(StartBlurEffect(isActive));
	}
	
	IEnumerator<float> StartBlurEffect(bool enable)
	{
		if(enable)
		{
			blurOptimized.enabled = enable;
			
			//focus
			blurOptimized.blurSize = 0.0f;
			// At 2 units per second, the fade in takes about 0.45 seconds.
			while(blurOptimized.blurSize<0.9f)
			{
				blurOptimized.blurSize += Time.deltaTime*2.0f;
				yield return Timing.WaitForOneFrame;
			}
			blurOptimized.blurSize = 0.9f;
		}
		else
		{
			while(blurOptimized.blurSize>0)
			{
				blurOptimized.blurSize -= Time.deltaTime*2.0f;
				yield return Timing.WaitForOneFrame;
			}
			blurOptimized.blurSize = 0.0f;
			blurOptimized.enabled = enable;
		}
	}
}
