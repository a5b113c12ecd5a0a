/*
 * Pool entry attached to a pooled object, holding its prefab key, the object and an in-use flag.
 * Destroying the object drops the entry from the pool.
 */
using UnityEngine;

public class GameObjectPoolData : MonoBehaviour
{
	[HideInInspector]
	public string prefabName;
	[HideInInspector]
	public GameObject go;
	[HideInInspector]
	public bool isUsed;
	public bool IsDestroyed;

	virtual public void Setup(string prefabName, GameObject go, bool isUsed)
	{
		this.prefabName = prefabName;
		this.go = go;
		this.isUsed = isUsed;
	}

	protected virtual void OnDestroy()
	{
		IsDestroyed = true;
		GameObjectPoolManager.instance.DestroyGameObject(this);
	}
}
