/*
 * Applies timed slow motion or speed-up on request. The ChangeTimeScale event carries a string
 * "scale;time", which is parsed and handed to a MEC coroutine. That coroutine sets Time.timeScale
 * for that many real seconds, then sets it back to 1.0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class FPSCounter : MonoBehaviour
{
    public float UpdateFrequency = 1.0f;
    public float FramesPerSec { get; protected set; }
    private CoroutineHandle coroutineHandleStartCountFPS;
    public float timeScale = 1.0f;

    private void Awake() {
        EventManager.instance.RegisterEvent(EventManager.EventID.ChangeTimeScale, OnChangeTimeScale);
    }

    private void OnDestroy() {
        Timing.KillCoroutines(coroutineHandleStartCountFPS);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.ChangeTimeScale, OnChangeTimeScale);
    }

    void OnChangeTimeScale(params object[] args) {
        string[] strCmd = args[0].ToString().Split(';');
        // float.Parse uses the current culture and throws on malformed input; "0.5;2", for
        // example, gives half speed for 2 seconds.
        float scale = float.Parse(strCmd[0]);
        float time = float.Parse(strCmd[1]);

        Timing.RunCoroutine(StartChangeTimeScale(scale, time));
    }

    IEnumerator<float> StartChangeTimeScale(float scale, float time)
    {
        float originalTimeScale = Time.timeScale;
        timeScale = scale;
        Time.timeScale = scale;

        // Measured in unscaled real time, so the duration is unaffected by the scale being
        // applied.
        float realEndTime = Time.realtimeSinceStartup + time;
        Time.timeScale = scale;
        while (realEndTime >= Time.realtimeSinceStartup)
        {
            yield return Timing.WaitForOneFrame;
        }

        timeScale = 1.0f;
        Time.timeScale = 1.0f;
    }
}
