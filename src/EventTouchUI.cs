/*
 * Switches a button and its touch image on or off together, so input and its visual cue change as
 * one, and plays sounds by name through SoundManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventTouchUI : MonoBehaviour {
    
    public GameObject imageTouch;
    public Button btn;

    public void OnAnimDisableTouch()
    {
        btn.enabled = false;
        imageTouch.SetActive(false);
    }

    public void OnAnimEnableTouch()
    {
        btn.enabled = true;
        imageTouch.SetActive(true);
    }

    public void OnAnimPlaySound(string soundName)
    {
        SoundManager.instance.PlaySound(soundName);
    }
}
