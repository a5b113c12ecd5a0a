/*
 * Controls a partner model's Animator by playing states through name hashes computed once, and
 * relays the model's animation-clip events to the EventManager and SoundManager. Moveout and the
 * moveout coroutine also end the partner's lifetime by scheduling destruction of its GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 配置在夥伴身上的 Animator  控制器
// 負責控制夥伴 Animator 上的動畫, 以及主角需要的一些動畫參數
public class PartnerAnimController : MonoBehaviour
{
	// battlemodel 上得animator
	public Animator animator;

	// ui名條要顯示的高度偏移
	// 可以在此設定各夥伴要調的高度
	public Vector3 partnerUiOffset;

	// 寶箱堆店世界的高度偏移
	public Vector3 shopChestUiOffset;

	readonly int HASH_PARTNER_IDLE = Animator.StringToHash("anim_pt_idle");
	readonly int HASH_PARTNER_ATK = Animator.StringToHash("anim_pt_atk");
	readonly int HASH_PARTNER_MOVEIN = Animator.StringToHash("anim_pt_movein");
	readonly int HASH_PARTNER_MOVEOUT = Animator.StringToHash("anim_pt_moveout");
	readonly int HASH_PARTNER_RUN = Animator.StringToHash("anim_pt_run");

	readonly int HASH_TRIGGER_ATK = Animator.StringToHash("triggerAtk");


	// 供控制端 中控制夥伴動畫
	public void Attack()
	{
		// Playing layer 0 at normalized time 0 restarts the attack clip even when it is already
		// playing.
		animator.Play( HASH_PARTNER_ATK , 0 , 0.0f );
	}

	// 切換 idle 狀態
	public void Run(bool enable)
	{
		if (enable)
		{
			animator.Play( HASH_PARTNER_RUN );
		}
		else
		{
			animator.Play( HASH_PARTNER_IDLE );
		}
	}

	// 供控制端 中控制夥伴動畫
	// 播完 moveout 後 刪除自己
	public float Moveout(bool noWait = false)
	{
		// Stays 0 when noWait is set, so callers get no wait time for an immediate removal.
		float timeLength = 0.0f;
		
		if (noWait == true)
		{
			Destroy( gameObject );
		}
		else
		{
			animator.Play( HASH_PARTNER_MOVEOUT );
			// Play takes effect on the next update; updating at once makes the length read below
			// the moveout state's.
			animator.Update( 0.0f );

			// The returned length is also the destroy delay, so a caller can wait exactly until
			// the partner is gone.
			timeLength = animator.GetCurrentAnimatorStateInfo(0).length;

			Destroy( gameObject , timeLength );
		}

		return timeLength;
	}

	// Partner 持續待在蓄勢區內 所以要等到 BATTLE_BEGIN 離開時在退場
	void OnBattlePartnerMoveout(params object[] args)
	{
		Debug.Log("OnBattlePartnerMoveout");
		StartCoroutine( StartMoveoutPartner() );
	}

	IEnumerator StartMoveoutPartner()
	{
		// Plays the moveout one frame after the event and destroys after a fixed 3 seconds instead
		// of reading the clip length as Moveout does.
		yield return null;
		animator.Play( HASH_PARTNER_MOVEOUT );
		Destroy( gameObject , 3.0f );
	} 

	// -------------------------
	// ClipAnimation 上的 event
	public void OnAnimAtk()
	{
		// Sends the same event and payload as OnAnimAtkMultiple with a factor of 1.
		EventManager.instance.SendEvent( EventManager.EventID.BattleMobAnimEvent, BattleAnimEvent.PartnerAtkMultiple , 1.0f );
	}

	public void OnAnimAtkMultiple( float factor )
	{
		EventManager.instance.SendEvent( EventManager.EventID.BattleMobAnimEvent, BattleAnimEvent.PartnerAtkMultiple , factor );
	}

	public void OnAnimAtkEnd()
	{
		EventManager.instance.SendEvent( EventManager.EventID.BattleMobAnimEvent, BattleAnimEvent.PartnerAtkEnd );
	}


	public void OnAnimShakeCamera( ShakeCameraParam shakeCameraParam )
	{
		EventManager.instance.SendEvent( EventManager.EventID.BattleShakeCameraEvent , shakeCameraParam );
	}

	public void OnAnimInstantiateParticle( string particleName )
	{
		EventManager.instance.SendEvent( EventManager.EventID.InstantiateParticle , particleName );
	}

	public void OnAnimPlayParticle( string particleName )
	{
		EventManager.instance.SendEvent( EventManager.EventID.InstantiateParticle , particleName );
	}

    public void OnAnimPlaySound(string soundName)
    {
        SoundManager.instance.PlaySound(soundName);
    }
}
