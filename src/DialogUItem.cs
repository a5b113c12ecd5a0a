/*
 * One line in a dialog list. Setup fills in the speaker and the text, turns literal backslash-n
 * pairs into line breaks, and sets the row height to both texts' preferred heights plus 10.
 * SetCurrentDialog shows the line and recolors the text and its outline to mark whether it is the
 * current one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DialogUItem : MonoBehaviour
{
	public LayoutElement layoutElement;
	public Text textName;
	public Text textDialog;

	public int dialogStep;

	public void Setup (DialogData data, int dialogStep)
	{
		textName.text = data.value0;
		textDialog.text = data.value1.Replace("\\n", "\n");
		this.dialogStep = dialogStep;
		layoutElement.preferredHeight = textName.preferredHeight + textDialog.preferredHeight + 10;
	}

	public void SetCurrentDialog(bool enable)
	{
		gameObject.SetActive(true);
		if (enable)
		{
			textDialog.color = new Color(1, 0.945f, 0.745f);
			textDialog.GetComponent<Outline>().effectColor = new Color(0.2941f, 0.0313f, 0.0000f);
		}
		else
		{
			textDialog.color = Color.white;
			textDialog.GetComponent<Outline>().effectColor = new Color(0.0039f, 0.1098f, 0.2196f);
		}
	}
}
