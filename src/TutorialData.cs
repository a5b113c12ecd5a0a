/*
 * One tutorial step: target object name, arrow direction, arrow and window positions, and text.
 */
using UnityEngine;

public class TutorialData
{
    public int id;
    public string targetname;
    public TutorialTable.ArrowType arrow;
    public Vector2 arrowPosition;
    public Vector2 windowsPosition;
    public string text;
}
