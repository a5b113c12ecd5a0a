/*
 * Runs a fairy's appear and disappear cycle on a timer in battle and forwards its animation events
 * to the game's event and sound managers. StartHideToShowFairy and StartShowToHideFairy start each
 * other in turn, each waiting a random whole number of seconds through DebugWaitForSeconds.
 * currentFairyState is shared by every coroutine: each one checks it again after a wait and stops
 * the cycle if another call has changed it. HideFairy, Attack and StartSkill break into the cycle,
 * and the attack and skill paths start it again when they finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MovementEffects;

public class FairyAnimController : MonoBehaviour
{

	public Animator animatorFairy;
	public SpriteRenderer srFairy;
	public SpriteRenderer srWing;
	public SpriteRenderer srPotion;
	public GameObject goButton;

	private FairyState currentFairyState;
	/// <summary>
	/// Cleared and polled by WaitAnimEvent; nothing in this class adds to it.
	/// </summary>
	private List<BattleAnimEvent> receivedAnimAtkEvent = new List<BattleAnimEvent>();
	private bool isBreakWaitAnimEvent;

	private CoroutineHandle coroutineHandleStartHideToShowFairy;
	private CoroutineHandle coroutineHandleStartShowToHideFairy;
	private CoroutineHandle coroutineHandleStartHideFairy;
	private CoroutineHandle coroutineHandleStartAttack;
	private CoroutineHandle coroutineHandleDebugWaitForSeconds;

	private float debugWaitTime;

	enum FairyState
	{
		Hide,
		Show,
		Atk,
		Skill
	};

	readonly int HASH_FAIRY_MOVE_IN = Animator.StringToHash("anim_fairy_move_in");
	readonly int HASH_FAIRY_MOVE_OUT = Animator.StringToHash("anim_fairy_move_out");
	readonly int HASH_FAIRY_ATK = Animator.StringToHash("anim_fairy_atk");

	public void ShowFairy()
	{
		if( FairyState.Hide == currentFairyState )
		{
			coroutineHandleStartHideToShowFairy = Timing.RunCoroutine(StartHideToShowFairy());
		}
	}

	//【施放技能、被殺死時需要隱藏光靈】
	public void HideFairy()   
	{
		if( FairyState.Show == currentFairyState )
		{
			// The show countdown is stopped, so it does not count down the next wait too.
			KillAllCoroutines();
			coroutineHandleStartHideFairy = Timing.RunCoroutine(StartHideFairy());
		}
	}

	/// <summary>
	/// Returns true only when the fairy is in Show; in any other state nothing happens and false is
	/// returned.
	/// </summary>
	public bool Attack()
	{
		if( FairyState.Show == currentFairyState )
		{
			KillAllCoroutines();
			coroutineHandleStartAttack = Timing.RunCoroutine(StartAttack());
			return true;
		}

		return false;
	}

	/// <summary>
	/// This method does not start itself, and its handle is not stored, so KillAllCoroutines cannot
	/// stop it; the state check after the last wait is what keeps it from restarting the cycle.
	/// </summary>
	public IEnumerator<float> StartSkill( string p_skillAnim )
	{
		KillAllCoroutines();

		currentFairyState = FairyState.Skill;
		goButton.SetActive(false);

		LeanTween.alpha(srFairy.gameObject, 0f, 0.2f);
		yield return Timing.WaitForSeconds(0.25f);
	
		// Setting the colours to white brings alpha back to 1 after the fade above, so the skill
		// animation is visible.
		srFairy.color  = Color.white;
		srWing.color   = Color.white;
		srPotion.color = Color.white;
		animatorFairy.Play(p_skillAnim, 0, 0f);

		yield return Timing.WaitForSeconds(1.5f);

		if( FairyState.Skill == currentFairyState )
		{
			coroutineHandleStartHideToShowFairy = Timing.RunCoroutine(StartHideToShowFairy());
		}
	}

	//【Hide => Show】 需等待一個隨機秒數
	IEnumerator<float> StartHideToShowFairy()
	{
		currentFairyState = FairyState.Hide;

		Vector2 randomRange     = ZalvanoDefineScriptableObject.instance.fairyRandomHideTime;

		// 藥瓶LV拿到的隱密倍率越高, 隨機隱密時間越短 =>越快出現
		int     randomHideTime  = (int)( Random.Range(randomRange.x, randomRange.y) * ZalvanoPlayerData.instance.fairyHideTimeFactor );

		coroutineHandleDebugWaitForSeconds = Timing.RunCoroutine(DebugWaitForSeconds(randomHideTime));
		yield return Timing.WaitUntilDone(coroutineHandleDebugWaitForSeconds);

		if( FairyState.Hide == currentFairyState )
		{
			animatorFairy.Play(HASH_FAIRY_MOVE_IN, 0, 0f);

			yield return Timing.WaitForSeconds(2f);

			// The button is enabled even if the state changed during the two-second wait; only the
			// next step of the cycle is skipped.
			goButton.SetActive(true);
			if( FairyState.Hide == currentFairyState )
			{
				coroutineHandleStartShowToHideFairy = Timing.RunCoroutine(StartShowToHideFairy());
			}
		}
	}

	//【Show => Hide】 需等待一個隨機秒數
	IEnumerator<float> StartShowToHideFairy()
	{
		currentFairyState = FairyState.Show;

		Vector2 randomRange   = ZalvanoDefineScriptableObject.instance.fairyRandomAppearTime;
		// The int overload of Random.Range leaves out the upper end, so a range of 5 to 10 gives 5
		// to 9 seconds.
		int     randomAppearTime = Random.Range((int)(randomRange.x), (int)(randomRange.y));

		coroutineHandleDebugWaitForSeconds = Timing.RunCoroutine(DebugWaitForSeconds(randomAppearTime));
		yield return Timing.WaitUntilDone(coroutineHandleDebugWaitForSeconds);

		if( FairyState.Show == currentFairyState )
		{
			currentFairyState = FairyState.Hide;
			goButton.SetActive(false);

			animatorFairy.Play(HASH_FAIRY_MOVE_OUT, 0, 0f);

			yield return Timing.WaitForSeconds(2.133f);
			if( FairyState.Hide == currentFairyState )
			{
				coroutineHandleStartHideToShowFairy = Timing.RunCoroutine(StartHideToShowFairy());
			}
		}
	}

	IEnumerator<float> StartHideFairy()
	{
		currentFairyState = FairyState.Hide;
		goButton.SetActive(false);

		animatorFairy.Play(HASH_FAIRY_MOVE_OUT, 0, 0f);

		yield return Timing.WaitForSeconds(2.133f);
	}

	IEnumerator<float> StartAttack()
	{
		currentFairyState = FairyState.Atk;
		goButton.SetActive(false);

		animatorFairy.Play(HASH_FAIRY_ATK, 0, 0f);

		yield return Timing.WaitForSeconds(3.866f);

		if( FairyState.Atk == currentFairyState )
		{
			coroutineHandleStartHideToShowFairy = Timing.RunCoroutine(StartHideToShowFairy());
		}
	}

	/// <summary>
	/// Waits in one-second steps so that debugWaitTime shows the seconds left; a wait of 0 or less
	/// ends at once, and a fraction rounds up, so 2.5 takes three steps.
	/// </summary>
	IEnumerator<float> DebugWaitForSeconds(float waitTime)
	{
		debugWaitTime = waitTime;
		while( debugWaitTime > 0f )
		{
			yield return Timing.WaitForSeconds(1f);
			debugWaitTime--;
		}
	}

	/// <summary>
	/// Checks the list once per frame and ends on the first of three outcomes: the event arrives,
	/// BreakWaitAnimEvent sets the flag, or 10 seconds pass, which logs an error.
	/// </summary>
	IEnumerator<float> WaitAnimEvent(BattleAnimEvent animEvent)
	{
		isBreakWaitAnimEvent = false;
		float maxWaitTime    = 10f;

		receivedAnimAtkEvent.Clear();
		// Remove returns true only when the event is in the list, and it takes out one copy.
		while(!receivedAnimAtkEvent.Remove(animEvent))
		{
			if( isBreakWaitAnimEvent )
			{
				Debug.Log("BreakWaitAnimEvent");
				isBreakWaitAnimEvent = false;
				yield break;
			}

			maxWaitTime -= Time.deltaTime;
			if( maxWaitTime <= 0f )
			{
				Debug.LogError("WaitAnimEvent: maxWaitTime, animEvent=" + animEvent);
				yield break;
			}

			yield return Timing.WaitForOneFrame;
		}
	}

	IEnumerator<float> BreakWaitAnimEvent()
	{
		receivedAnimAtkEvent.Clear();
		isBreakWaitAnimEvent = true;
		yield return Timing.WaitForOneFrame;
	}

	void OnDestroy()
	{
		KillAllCoroutines();
	}

	void KillAllCoroutines()
	{
		Timing.KillCoroutines(coroutineHandleDebugWaitForSeconds);
		Timing.KillCoroutines(coroutineHandleStartHideToShowFairy);
		Timing.KillCoroutines(coroutineHandleStartShowToHideFairy);
		Timing.KillCoroutines(coroutineHandleStartHideFairy);
		Timing.KillCoroutines(coroutineHandleStartAttack);
	}

//////////////////////////////////////////////////////////////////////////////////////////////////

	public void OnAnimAtk(float factor)
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleFairyAttack, factor, true);
	}

	public void OnAnimAtkNoSp(float factor)
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleFairyAttack, factor, false);
	}

	public void OnAnimMoveIn()
	{
	}

	public void OnAnimMoveOut()
	{
	}

	public void OnAnimFadeout()
	{
	}

	public void OnAnimSkill()  //沒有使用, 應該由Scene的LeanTween控制 fairy animator
	{
		Debug.LogError("OnAnimSkill沒有功能");
	}

	/// <summary>
	/// The animation event methods from here on forward their argument to EventManager or
	/// SoundManager as they are.
	/// </summary>
	public void OnAnimShakeCamera(ShakeCameraParam shakeCameraParam)
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleShakeCameraEvent, shakeCameraParam);
	}

	//【重要:播完的特效會自動刪除】
	public void OnAnimPlayParticle(string particleName)
	{
		EventManager.instance.SendEvent(EventManager.EventID.InstantiateParticle, particleName);
	}

	public void OnAnimStopParticle(string particleName)
	{
		EventManager.instance.SendEvent(EventManager.EventID.StopParticle, particleName);
	}

	public void OnAnimPlaySound(string soundName)
	{
		SoundManager.instance.PlaySound(soundName);
	}

	public void OnAnimRecoverHp()
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleFairyRecoverHp);
	}	

}
