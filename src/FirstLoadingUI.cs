/*
 * Shows loading progress as a bar fill and an optional percent text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstLoadingUI : ZalvanoUIBase
{
    public Image imgBar;
    public Text textPercent;

    public void UpdateLoadingValue(float p_value)
    {
        // Only the bar is clamped; the text truncates, so 0.999 shows 99%.
        float value = Mathf.Clamp01(p_value / 1);
        imgBar.fillAmount = value;
        
        if(null != textPercent)
            textPercent.text = string.Format("{0}%", (int)(p_value * 100));
    }
}
