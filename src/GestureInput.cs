/*
 * Turns pointer movement into skill events. Each frame it first checks for a loop-shaped stroke,
 * sent as index 3. Otherwise, while a press started by OnPointerDown is held, a drag of at least
 * 75 pixels right, up or left sends index 0, 1 or 2. Sending any event marks the pointer as up, so
 * one press yields at most one directional event. A saved preference and the SettingsGesture event
 * switch the component on or off, and Update does not run while it is off.
 */
using UnityEngine;

public class GestureInput : MonoBehaviour
{
    private enum TouchState
    {
        NONE, DOWN, UP
    }

    private TouchState touchState;
    private Vector3 touchPositionStart;
    private Vector3 touchPositionPrev;
    private float TRIGGER_RANGE = 75.0f;    // for triangle range
    private float TRIGGER_THRESHOLD = 130000.0f;    // for trigger, higher value for quickly gesture
    private float gestureLength;
    private int gestureCount;
    private Vector2 gestureSum = Vector2.zero;
    /// <summary>
    /// Stroke points sampled at least 10 pixels apart; IsGestureDone fills and clears this list.
    /// </summary>
    private System.Collections.Generic.List<Vector2> gestureDetector = new System.Collections.Generic.List<Vector2>();

    void Start()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.SettingsGesture, OnSettingsGesture);
        // A missing key defaults to 1 (enabled); any other stored value disables the component.
        int value = PlayerPrefs.GetInt("zalvano_settings_gesture", 1);
        if (value != 1)
            enabled = false;
    }

    private void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.SettingsGesture, OnSettingsGesture);
    }

    void OnSettingsGesture(params object[] args)
    {
        // args[0] must be a boxed bool; any other type throws on the cast.
        enabled = (bool)args[0];
    }

    public void OnPointerDown()
    {
        touchState = TouchState.DOWN;
        touchPositionStart = Input.mousePosition;
        touchPositionPrev = touchPositionStart;
    }

    public void OnPointerUp()
    {
        touchState = TouchState.UP;
    }

    void Update()
    { 
        // More than one finger cancels the press before any gesture check.
        if (Input.touchCount > 1)
        {
            OnPointerUp();
            return;
        }

        // check gesture
        if (IsGestureDone())
        {
            SimulateClickSkillButton(3);
        }
        else if (touchState == TouchState.DOWN)
        {
            // Unity screen coordinates grow right and up, so these tests mean right, up and left.
            // They run in that order, so a diagonal drag reports the first one that passes.
            if (IsTrigger(Input.mousePosition.x, touchPositionStart.x))
            {
                SimulateClickSkillButton(0);
            }
            else if (IsTrigger(Input.mousePosition.y, touchPositionStart.y))
            {
                SimulateClickSkillButton(1);
            }
            else if (IsTrigger(touchPositionStart.x, Input.mousePosition.x))
            {
                SimulateClickSkillButton(2);
            }
        }

    }

    private bool CheckIsOverThreshold()
    {
        float dragDistance = (Input.mousePosition - touchPositionPrev).sqrMagnitude;
        touchPositionPrev = Input.mousePosition;
        if(dragDistance >= TRIGGER_THRESHOLD)
        {
            touchPositionStart = Input.mousePosition;
            return true;
        }
        return false;
    }
     
    /// <summary>
    /// True only when pos_0 exceeds pos_1 by at least 75, so the argument order sets the direction.
    /// </summary>
    private bool IsTrigger(float pos_0, float pos_1)
    {
        if (pos_0 - pos_1 >= TRIGGER_RANGE)
        {
            return true;
        }

        return false;
    }

    private void SimulateClickSkillButton(int index)
    {
        touchState = TouchState.UP;
        EventManager.instance.SendEvent(EventManager.EventID.GestureInput, index);
    }

    /// <summary>
    /// Samples the single touch on Android and iOS and the left mouse button elsewhere; lifting,
    /// cancelling or using a second finger clears the samples.
    /// </summary>
    private bool IsGestureDone()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touches.Length != 1)
            {
                gestureDetector.Clear();
                gestureCount = 0;
            }
            else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
                gestureDetector.Clear();
            }
            else if (Input.touches[0].phase == TouchPhase.Moved)
            {
                Vector2 touch = Input.touches[0].position;
                if (gestureDetector.Count == 0 || (touch - gestureDetector[gestureDetector.Count - 1]).magnitude > 10.0f)
                {
                    gestureDetector.Add(touch);
                }
            }
        }
        else
        { // Quickly gesture bug fixed on Unity (Mouse button position vestigial)
            if (Input.GetMouseButtonUp(0))
            {
                gestureDetector.Clear();
                gestureCount = 0;
            }
            else if (Input.GetMouseButton(0))
            {
                Vector2 touch = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                if (gestureDetector.Count == 0 || (touch - gestureDetector[gestureDetector.Count - 1]).magnitude > 10.0f)
                {
                    gestureDetector.Add(touch);
                }
            }
        }

        // Fewer than 10 samples is too short a stroke to judge.
        if (gestureDetector.Count < 10)
        {
            return false;
        }

        gestureSum = Vector2.zero;
        gestureLength = 0.0f;

        Vector2 prevDelta = Vector2.zero;

        // The loop skips the last sample. Any turn of more than 90 degrees between consecutive
        // segments (negative dot) discards the whole stroke. The first segment is compared with a
        // zero vector, giving 0, so it always passes.
        for (int i = 0; i < gestureDetector.Count - 2; i++)
        {
            Vector2 delta = gestureDetector[i + 1] - gestureDetector[i];
            float deltaMag = delta.magnitude;
            gestureSum += delta;
            gestureLength += deltaMag;

            float dot = Vector2.Dot(delta, prevDelta);
            if (dot < 0f)
            {
                gestureDetector.Clear();
                gestureCount = 0;
                return false;
            }
            prevDelta = delta;
        }

        // Integer thresholds from screen size: at 1920x1080, min = 750, so the path must be longer
        // than 750 pixels yet end less than 375 from its start, which makes it a wide, nearly
        // closed loop.
        int min = (Screen.width + Screen.height) / 4;

        if (gestureLength > min && gestureSum.magnitude < min / 2)
        {
            gestureDetector.Clear();
            gestureCount++;
            // gestureCount is at least 1 after the increment, so the first qualifying loop already
            // returns true.
            if (gestureCount >= 1)
            {
                return true;
            }
        }

        return false;
    }
}
