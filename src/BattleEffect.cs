/*
 * Plays battle particle effects in response to global events. PlayParticle loads a prefab from the
 * BattleEffect resource folder, takes an instance from the object pool, plays it and remembers it.
 * A matching StopParticle stops it and returns it to the pool half a second later.
 * InstantiateParticle instead hands the instance to BattleEffectData, which stops and releases
 * itself. The handlers are live only while the component is enabled.
 */
using UnityEngine;

using System;

using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ParticleData
{
	public ParticleSystem ps;
	public float speed = 1;

	public ParticleData(ParticleSystem ps, float speed)
	{
		this.ps = ps;
		this.speed = speed;
	}
}

public class BattleEffect : MonoBehaviour
{
	const string PATH_BATTLEEFFECT = "BattleEffect/";

	/// <summary>
	/// Instances started by PlayParticle and not yet stopped. StopParticle searches this list by
	/// pool prefab name.
	/// </summary>
	List<GameObjectPoolData> listParticleSystem = new List<GameObjectPoolData>();

	void OnEnable()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.PlayParticle, OnPlayParticle);
		EventManager.instance.RegisterEvent(EventManager.EventID.StopParticle, OnStopParticle);
		EventManager.instance.RegisterEvent(EventManager.EventID.InstantiateParticle, OnInstantiateParticle);
	}

	/// <summary>
	/// Handlers are registered in OnEnable and removed in OnDisable, so they follow the component's
	/// state.
	/// </summary>
	void OnDisable()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.PlayParticle, OnPlayParticle);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.StopParticle, OnStopParticle);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.InstantiateParticle, OnInstantiateParticle);
	}

	void OnPlayParticle(params object[] args)
	{
		string particleName = args[0] as string;

		MovementEffects.Timing.RunCoroutine(StartPlayParticle(PATH_BATTLEEFFECT + particleName));
	}

	void OnStopParticle(params object[] args)
	{
		string particleName = args[0] as string;

		MovementEffects.Timing.RunCoroutine(StartStopParticle(particleName));
	}

	/// <summary>
	/// The load result arrives through a callback, so the coroutine only issues the request and
	/// ends. A failed load logs an error and adds nothing to the list.
	/// </summary>
	IEnumerator<float> StartPlayParticle(string particleName)
	{
		ResourceManager.instance.Load(particleName, (obj) =>
		{
			if(obj == null)
			{
				Debug.LogError("找不到BattleEffect, particleName=" + particleName);
				return;
			}
			GameObject go = obj as GameObject;

			GameObjectPoolData data = GameObjectPoolManager.instance.EnableGameObject(go.name, go);
			var ps = data.go.GetComponent<ParticleSystem>();
			ps.Play(true);
			listParticleSystem.Add(data);
		});
		yield break;
	}

	IEnumerator<float> StartStopParticle(string particleName)
	{
		// Find returns the first match, so when several copies of one prefab are playing, the
		// earliest started copy is stopped first.
		GameObjectPoolData playingParticle = listParticleSystem.Find(goData => goData.prefabName == particleName);
		if(playingParticle != null)
		{
			var ps = playingParticle.go.GetComponent<ParticleSystem>();
			ps.Stop(true);
			listParticleSystem.Remove(playingParticle);

			// Stop lets particles already emitted keep playing, and the wait lets them finish
			// before the object is deactivated.
			yield return MovementEffects.Timing.WaitForSeconds(0.5f);
			GameObjectPoolManager.instance.DisableGameObject(playingParticle);
		}
		else
		{
			Debug.LogWarning("沒有啟動的particle, particleName=" + particleName);
		}
	}

	void OnInstantiateParticle(params object[] args)
	{
		string particleName = args[0] as string;
		ResourceManager.instance.Load(PATH_BATTLEEFFECT + particleName, obj =>
		{
			GameObject go = obj as GameObject;
			if(go != null)
			{
				InstantiatePooledParticle(go);
			}
			else
			{
				Debug.LogError("OnInstantiateParticle: 找不到particle=BattleEffect/" + particleName);
			}
		});
	}

	/// <summary>
	/// The prefab is expected to carry a BattleEffectData. If it has none, one is added so the
	/// effect still stops and returns to the pool on its own.
	/// </summary>
	void InstantiatePooledParticle(GameObject go)
	{
		GameObjectPoolData data = GameObjectPoolManager.instance.EnableGameObject(go.name, go);
		var battleEffectData = data.go.GetComponent<BattleEffectData>();
		if(battleEffectData != null)
		{
			battleEffectData.Setup(go.name);
		}
		else
		{
			Debug.LogErrorFormat("{0} 需要有BattleEffectData", go.name);
			var newBattleEffectData = data.go.AddComponent<BattleEffectData>();
			newBattleEffectData.Setup(go.name);
		}
	}
}
