/*
 * Scrolls the staff roll by tweening rect's Y to RollingPos over RollingTime seconds, then closes
 * the UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class EdStaffRollUI : ZalvanoUIBase
{
    public RectTransform rect;
    public float RollingPos     = 2200;
    public float RollingTime    = 20;

    public void Setup()
    {
        LeanTween.moveY(rect, RollingPos, RollingTime).setOnComplete(() => {
            OnClickCloseBtn();
        });    
    }
}
