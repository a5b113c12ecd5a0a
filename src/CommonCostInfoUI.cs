/*
 * Builds a confirmation dialog with localized Yes and Cancel labels, and stores the yes/no
 * callbacks in the fields it inherits from CommonInfoUI. Before the title and description are
 * shown, GetOutputTextAndSetImg replaces cost tags with blank space and places the single imgCost
 * image at the coordinates written in each tag.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;


public class CommonCostInfoUI : CommonInfoUI {
    public const string _PATH_ASSET = "UI/ui_commonCostInfo";
    public enum cost { violet, count, };
    public Image imgCost;
    public Sprite[] sprites = new Sprite[1];
    /// <summary>
    /// Group 1 is the cost name, and groups 2 and 3 are optional-minus digit runs that may be
    /// empty. For example "[#violet 10,-5]" yields violet, 10 and -5.
    /// </summary>
    Regex regex = new Regex(@"\[#(.+?) (\-{0,1}\d{0,}),(\-{0,1}\d{0,})]", RegexOptions.Singleline);

    public override void Setup(string p_title, string p_desc = null, CommonUICallback p_YesBtnCb = null, CommonUICallback p_NoBtnCb = null) {
        YesBtn.GetComponentInChildren<Text>().text = LocalizationManager.instance.GetString("COMMON_MSG_YES");
        if (p_NoBtnCb != null) {
            NoBtn.GetComponentInChildren<Text>().text = LocalizationManager.instance.GetString("COMMON_MSG_CANCEL");
        } else {
            // Without a cancel callback there is no reason to offer Cancel, so only Yes remains.
            NoBtn.gameObject.SetActive(false);
        }

        if (p_title != null) {
            textTitle.text = GetOutputTextAndSetImg(p_title);
        }

        if (p_desc != null) {
            textDesc.text = GetOutputTextAndSetImg(p_desc);
        }

        YesBtnCb = p_YesBtnCb;
        NoBtnCb = p_NoBtnCb;
    }

    string GetOutputTextAndSetImg(string text) {
        StringBuilder sb = new StringBuilder();
        sb.Length = 0;

        int prevMatchEndIndex = 0;
        if (regex.IsMatch(text)) {
            foreach (Match match in regex.Matches(text)) {
                // Enum.Parse throws for a name that is not a member of cost. The sprites array is
                // indexed by the enum value, so it needs a sprite for each member before count.
                cost costType = (cost)System.Enum.Parse(typeof(cost), match.Groups[1].Value);
                imgCost.sprite = sprites[(int)costType];
                // Every tag overwrites the same image, so only the last tag's sprite and position
                // survive. An empty coordinate such as "[#violet ,5]" matches the pattern, but
                // int.Parse throws on it.
                imgCost.transform.localPosition = new Vector3(int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), 0f);
                sb.Append(text.Substring(prevMatchEndIndex, (match.Index - prevMatchEndIndex)));
                // Eight spaces take the place of the whole tag in the output text.
                sb.Append("        ");
                prevMatchEndIndex = match.Index + match.Length;
            }
            imgCost.gameObject.SetActive(true);
            sb.Append(text.Substring(prevMatchEndIndex, (text.Length - prevMatchEndIndex)));
            return sb.ToString();
        } else {
            return text;
        }
    }
}
