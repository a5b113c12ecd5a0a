/*
 * Every m_repeatTime seconds, 30 minutes by default with the first run after the same delay,
 * unloads unused assets and forces a garbage collection.
 */
using UnityEngine;
using System;

public class GarbageCollector : MonoBehaviour
{
    public float m_repeatTime = 30 * 60f;   // every 30 mins
    private void Start()
    {
        EnableGarbageCollection();
    }

    private void OnGarbageCollect()
    {
        // The field is read at each call, so setting it to zero or less at runtime stops the
        // repeating invoke.
        if (m_repeatTime <= 0f)
        {
            Debug.Log("OnGarbageCollect: cancelled");
            CancelInvoke("OnGarbageCollect");
            return;
        }

        Debug.Log("OnGarbageCollect");
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    public void EnableGarbageCollection()
    {
        InvokeRepeating("OnGarbageCollect", m_repeatTime, m_repeatTime);
    }
}
