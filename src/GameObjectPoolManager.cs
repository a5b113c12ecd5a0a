/*
 * Lazily created singleton that pools GameObjects by prefab name. EnableGameObject reuses the
 * first free entry for a name, or clones the given template into the template's parent.
 * DisableGameObject deactivates an entry and HideGameObject only moves it off screen; both mark it
 * free. Entries whose objects were destroyed are dropped from the lists, and
 * DestroyCachedGameObject clears everything.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class GameObjectPoolManager
{
	static GameObjectPoolManager m_instance = null;
	Dictionary<string, List<GameObjectPoolData>> dicGameObjectData = new Dictionary<string, List<GameObjectPoolData>>();
	readonly Vector3 POSITION_HIDE_GO = new Vector3(0, 0, -9999);

	public static GameObjectPoolManager instance
	{
		get
		{
			if(m_instance == null)
				m_instance = new GameObjectPoolManager();
			return m_instance;
		}
	}

	/// <summary>
	/// Coroutine that creates preloadNum inactive, free instances, one per frame to spread the
	/// cost. It only runs when driven by the coroutine scheduler.
	/// </summary>
	public IEnumerator<float> PreloadGameObject(string prefabName, GameObject gameobjectInstance, int preloadNum = 1)
	{
		if(!dicGameObjectData.ContainsKey(prefabName))
		{
			dicGameObjectData.Add(prefabName, new List<GameObjectPoolData>());
		}

		for(int i = 0; i < preloadNum;i++)
		{
			GameObject go = GameObject.Instantiate(gameobjectInstance);
			go.transform.SetParent(gameobjectInstance.transform.parent, false);
			go.transform.localScale = gameobjectInstance.transform.localScale;
			go.transform.localPosition = gameobjectInstance.transform.localPosition;

			go.SetActive(false);

			GameObjectPoolData data = go.GetComponent<GameObjectPoolData>();
			if(data == null)
			{
				data = go.AddComponent<GameObjectPoolData>();
			}
			
			data.Setup(prefabName, go, false);
			dicGameObjectData[prefabName].Add(data);

			// 每frame創建一次
			yield return MovementEffects.Timing.WaitForOneFrame;
		}
	}

	public GameObjectPoolData EnableGameObject(string prefabName, GameObject gameobjectInstance)
	{
		if(!dicGameObjectData.ContainsKey(prefabName))
		{
			dicGameObjectData.Add(prefabName, new List<GameObjectPoolData>());
		}

		// Only isUsed decides reuse, so an entry freed with HideGameObject is reused while it is
		// still active.
		var dataFind = dicGameObjectData[prefabName].Find(x => x.isUsed == false);
		if(dataFind == null)
		{
			GameObject go = GameObject.Instantiate(gameobjectInstance);
			go.transform.SetParent(gameobjectInstance.transform.parent, false);
			go.transform.localScale = gameobjectInstance.transform.localScale;
			go.transform.localPosition = gameobjectInstance.transform.localPosition;

			go.SetActive(true);

			var data = go.GetComponent<GameObjectPoolData>();
			if(data == null)
			{
				data = go.AddComponent<GameObjectPoolData>();
			}

			data.Setup(prefabName, go, true);
			dicGameObjectData[prefabName].Add(data);
			return data;
		}
		else
		{
			// A free entry whose object is gone is removed and the lookup retried. The retry
			// either finds the next free entry or creates a new one.
			if(ZalvanoUtility.IsNullOrDestroyed(dataFind.go))
			{
				Debug.LogError("EnableGameObject: data.go is destroyed, reinstantiate");
				dicGameObjectData[prefabName].Remove(dataFind);  // 移除壞掉的data 重new一個data
				dataFind = EnableGameObject(prefabName, gameobjectInstance);
			}
			else
			{
				dataFind.isUsed = true;
				// A reused object takes the template's scale and local position but keeps its
				// current parent.
				dataFind.go.transform.localScale = gameobjectInstance.transform.localScale;
				dataFind.go.transform.localPosition = gameobjectInstance.transform.localPosition;

				dataFind.go.SetActive(true);
			}
			return dataFind;
		}
	}

	public void DisableGameObject(string prefabName, GameObject go)
	{
		// Indexes the dictionary directly, so the prefab name must already have a list or this
		// throws.
		var dataFind = dicGameObjectData[prefabName].Find(x => x.go == go);
		if(dataFind == null)
			Debug.LogErrorFormat("DisableGameObject: can't find gameobject, prefabName={0}, go={1}", prefabName, go);
		else
		{
			dataFind.isUsed = false;
			dataFind.go.SetActive(false);
		}
	}

	public void DestroyGameObject(GameObjectPoolData data)
	{
		List<GameObjectPoolData> list = null;

		if(dicGameObjectData.TryGetValue(data.prefabName, out list))
		{
			list.Remove(data);
		}

		GameObject.Destroy(data.go);
		data.go = null;
		data.IsDestroyed = true;
	}

	public void DisableGameObject(GameObjectPoolData data)
	{
		// A destroyed entry is only removed from its list, because its object can no longer be
		// deactivated.
		if(data.IsDestroyed)
		{
			List<GameObjectPoolData> list = null;

			if(dicGameObjectData.TryGetValue(data.prefabName, out list))
			{
				list.Remove(data);
			}
			return;
		}

		data.isUsed = false;
		data.go.SetActive(false);
	}

	public void HideGameObject(GameObjectPoolData data)
	{
		if(data.IsDestroyed)
		{
			Debug.LogErrorFormat("HideGameObject: {0} has been destroyed", data);

			List<GameObjectPoolData> list = null;

			if(dicGameObjectData.TryGetValue(data.prefabName, out list))
			{
				list.Remove(data);
			}
			return;
		}

		data.isUsed = false;
		// The object stays active and only moves out of view. EnableGameObject restores its
		// position when it is reused.
		data.go.transform.localPosition = POSITION_HIDE_GO;
	}

	public void DestroyCachedGameObject()
	{
		foreach(var keypair in dicGameObjectData)
		{
			var list = keypair.Value;
			for(int i = 0; i < list.Count; i++)
			{
				// Every pooled object is destroyed, in use or not, before the lists are emptied.
				GameObject.Destroy(list[i].go);
				list[i].go = null;
				list[i].IsDestroyed = true;
			}
			list.Clear();
		}
		dicGameObjectData.Clear();
	}
}
