/*
 * Holds one dialog line with its weight, text and animation names.
 */
using UnityEngine;

public class IndexDialogData
{
	public int id;
	public int indexSetId;
	public int reqAreaId;
	public int weight;
	public string text;
	public string anim_mouth_speak;
	public string anim_mouth;
	public string anim_eye;
}
