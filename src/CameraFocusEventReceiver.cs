/*
 * Maps three battle camera events to animator triggers on the battle canvas. The focus none, focus
 * in and focus out events each set their matching trigger. Any arguments sent with the events are
 * ignored.
 */
using UnityEngine;
using MovementEffects;
using UnityStandardAssets.ImageEffects;

public class CameraFocusEventReceiver : MonoBehaviour
{
	/// <summary>
	/// Trigger names are hashed once into static fields, so each call skips the string lookup.
	/// </summary>
	private static readonly int HASH_FOCUS_NONE = Animator.StringToHash("focus_none");
	private static readonly int HASH_FOCUS_IN = Animator.StringToHash("focus_in");
	private static readonly int HASH_FOCUS_OUT = Animator.StringToHash("focus_out");

	/// <summary>
	/// This must be assigned in the scene, because every handler sets a trigger on this animator.
	/// </summary>
	public Animator animatorBattleCanvas;

	void OnEnable()
	{
		// Each event ID has its own handler, so each event sets exactly one trigger.
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleCameraFocusNone, OnBattleCameraFocusNone);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleCameraFocusIn, OnBattleCameraFocusIn);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleCameraFocusOut, OnBattleCameraFocusOut);
	}

	/// <summary>
	/// Listeners are added in OnEnable and removed in OnDisable, so they follow the object's state.
	/// </summary>
	void OnDisable()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCameraFocusNone, OnBattleCameraFocusNone);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCameraFocusIn, OnBattleCameraFocusIn);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCameraFocusOut, OnBattleCameraFocusOut);
	}

	void OnBattleCameraFocusNone(params object[] args)
	{
		animatorBattleCanvas.SetTrigger(HASH_FOCUS_NONE);
	}

	void OnBattleCameraFocusIn(params object[] args)
	{
		animatorBattleCanvas.SetTrigger(HASH_FOCUS_IN);
	}

	void OnBattleCameraFocusOut(params object[] args)
	{
		animatorBattleCanvas.SetTrigger(HASH_FOCUS_OUT);
	}
}
