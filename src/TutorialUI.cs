/*
 * Shows one tutorial step over the UI: a message box, an optional bouncing arrow and a target
 * button, with other buttons optionally disabled. Setup resets the overlay and starts StartSetUI,
 * which wires the callback to the target, locks other buttons, places the window and arrow, and
 * fades in. UnactiveTutorialStep or OnCloseTutorialUI later restore the locked buttons from
 * DictInteractableBtn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MovementEffects;

public class TutorialUI : ZalvanoUIBase 
{
    public Image            imgBlock;
    public Text             tutoText;
    public RectTransform    rectBg;
    public RectTransform    rectArrow;
    SpriteRenderer          spriteArrow;
    public CanvasGroup      canvasGroup;

    public Button tutoBtn;

    /// <summary>
    /// Step callback added to the target button's onClick and removed when the step ends.
    /// </summary>
    private UnityEngine.Events.UnityAction m_cb;
    private TutorialData        tutoData;
    private Button              targetBtn;
    private bool                disableBtn;
    /// <summary>
    /// Each button's interactable state before the tutorial disabled it; restored and cleared when
    /// a step ends or the UI closes.
    /// </summary>
    private Dictionary<Button, bool> DictInteractableBtn = new Dictionary<Button, bool>();
    private float               fadeTime = 0.2f;
    public Vector3              uiPosAdd = Vector3.zero;        //由外部呼叫 : 新增坐標
    private Vector3             rotateZ = new Vector3(0, 0, 90);
    private float               tweenAdd = 20;
    private float               tweenTime = 0.8f;

    private CoroutineHandle coroutineStartSetUI;

    public void Setup(TutorialData p_tutoData, bool p_disableBtn, UnityEngine.Events.UnityAction p_cb = null)
    {
        spriteArrow = rectArrow.GetComponent<SpriteRenderer>();
        rectArrow.gameObject.SetActive(false);
        // Blocks touches again while a reused overlay fades in for the next step.
        imgBlock.raycastTarget = true;

        // Moves under UIManager as the last sibling so the overlay draws over other UI.
        transform.SetParent(UIManager.instance.transform, false);
        transform.SetAsLastSibling();

        tutoData = p_tutoData;
        disableBtn = p_disableBtn;

        // Drops listeners left on the overlay's own button by the previous step.
        tutoBtn.onClick.RemoveAllListeners();
        m_cb = p_cb;

        coroutineStartSetUI = Timing.RunCoroutine(StartSetUI());
    }

    IEnumerator<float> StartSetUI()
    {
        // A target named like tutoBtn uses the overlay's own button; any other name is found with
        // GameObject.Find, which sees only active objects, so the target must exist and be active.
        if (tutoData.targetname != string.Empty)
        {
            if (tutoData.targetname == tutoBtn.name)
            {
                targetBtn = tutoBtn;
                tutoBtn.gameObject.SetActive(true);
            }
            else
            { 
                targetBtn = GameObject.Find(tutoData.targetname).GetComponentInChildren<Button>();
                tutoBtn.gameObject.SetActive(false);
            }
        }
        else
            tutoBtn.gameObject.SetActive(false);
       

        // The callback is added first, and the target is made interactable one frame later.
        if (null != targetBtn)
        {
            if (null != m_cb)
                targetBtn.onClick.AddListener(m_cb);

            yield return Timing.WaitForOneFrame;
            SetTargetBtnActive(true);
        }

        if (disableBtn)
        {
            // FindObjectsOfType returns only active buttons. A button already in the dictionary
            // keeps its first saved state, so later steps do not record it as disabled.
            Button[] allButtons = System.Array.ConvertAll(FindObjectsOfType(typeof(Button)), gameObj => (gameObj as Button));
            for (int i = 0; i < allButtons.Length; ++i)
            {
                Button btn = allButtons[i];
                if (btn == targetBtn) continue;
                if (DictInteractableBtn.ContainsKey(btn)) continue;

                DictInteractableBtn.Add(btn, btn.interactable);
                allButtons[i].interactable = false;
            }
        }

        // Turns the two-character sequence backslash-n from the table text into real line breaks.
        tutoText.text = tutoData.text.Replace("\\n","\n");
        UpdateArrow();

        // Fades in over fadeTime, waits 0.2 seconds more, then lets touches pass the block image.
        LeanTween.alphaCanvas(canvasGroup, 1, fadeTime);
        yield return Timing.WaitForSeconds(fadeTime);
        yield return Timing.WaitForSeconds(0.2f);

        imgBlock.raycastTarget = false;
        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// uiPosAdd shifts both window and arrow for this step only, then resets to zero. The arrow
    /// ping-pongs tweenAdd units toward its direction over tweenTime, e.g. an up arrow at y 100
    /// moves between 100 and 120; left and right turn 90 degrees about Z.
    /// </summary>
    private void UpdateArrow()
    {
        Quaternion rot = Quaternion.identity;
        Vector3 windowsPos = tutoData.windowsPosition;
        Vector3 arrowPos = tutoData.arrowPosition;
        arrowPos += uiPosAdd;
        windowsPos += uiPosAdd;
        uiPosAdd = Vector3.zero;
        rectBg.localPosition = windowsPos;
        rectArrow.localPosition = arrowPos;

        switch (tutoData.arrow)
        {
            case TutorialTable.ArrowType.none:
            default: rectArrow.gameObject.SetActive(false); break;
            case TutorialTable.ArrowType.up: rot.eulerAngles = Vector3.zero; spriteArrow.flipX = false; spriteArrow.flipY = true;
                rectArrow.gameObject.SetActive(true);
                LeanTween.moveLocalY(rectArrow.gameObject, arrowPos.y + tweenAdd, tweenTime).setLoopPingPong().tweenType = LeanTweenType.easeInOutCubic;
                break;

            case TutorialTable.ArrowType.down: rot.eulerAngles = Vector3.zero; spriteArrow.flipX = false; spriteArrow.flipY = false;
                rectArrow.gameObject.SetActive(true);
                LeanTween.moveLocalY(rectArrow.gameObject, arrowPos.y - tweenAdd, tweenTime).setLoopPingPong().tweenType = LeanTweenType.easeInOutCubic;
                break;

            case TutorialTable.ArrowType.left: rot.eulerAngles = rotateZ; spriteArrow.flipX = true; spriteArrow.flipY = true;
                rectArrow.gameObject.SetActive(true);
                LeanTween.moveLocalX(rectArrow.gameObject, arrowPos.x - tweenAdd, tweenTime).setLoopPingPong().tweenType = LeanTweenType.easeInOutCubic;
                break;
            case TutorialTable.ArrowType.right: rot.eulerAngles = rotateZ; spriteArrow.flipX = true; spriteArrow.flipY = false;
                rectArrow.gameObject.SetActive(true);
                LeanTween.moveLocalX(rectArrow.gameObject, arrowPos.x + tweenAdd, tweenTime).setLoopPingPong().tweenType = LeanTweenType.easeInOutCubic;
                break;
        }
        rectArrow.rotation = rot;
    }

    // 先淡出畫面 最後做恢復互動(不會在此done)
    public IEnumerator<float> UnactiveTutorialStep(bool onlyChangeCanvas)
    {
        // With onlyChangeCanvas the step's visuals and callback are cleared but other buttons stay
        // disabled; otherwise the saved states are restored and a 0.3 second wait follows.
        LeanTween.alphaCanvas(canvasGroup, 0, 0.2f);

        if (null != targetBtn)
        {
            if (null != m_cb)
                targetBtn.onClick.RemoveListener(m_cb);

            targetBtn = null;
        }

        tutoText.text = string.Empty;
        LeanTween.cancel(rectArrow.gameObject);
        rectArrow.gameObject.SetActive(false);

        if (onlyChangeCanvas) yield break;

        foreach (var btn in DictInteractableBtn.Keys)
        {
            if(null != btn) btn.interactable = DictInteractableBtn[btn];
        }
        DictInteractableBtn.Clear();

        yield return Timing.WaitForSeconds(0.3f);
    }

    /// <summary>
    /// Restores saved button states and stops StartSetUI before closing.
    /// </summary>
    public void OnCloseTutorialUI()
    {
        foreach (var btn in DictInteractableBtn.Keys)
        {
            if (null != btn) btn.interactable = DictInteractableBtn[btn];
        }
        DictInteractableBtn.Clear();

        Timing.KillCoroutines(coroutineStartSetUI);

        OnClickCloseBtn();
    }

    /// <summary>
    /// Does nothing when no target is set.
    /// </summary>
    private void SetTargetBtnActive(bool active)
    {
        if (null == targetBtn) return;
        targetBtn.interactable = active;
    }
}
