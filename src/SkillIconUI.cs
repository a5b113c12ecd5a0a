/*
 * Shows a skill button's state. Setup records the rune, toggles the rune frame and sprite, and
 * sets whether the button can be pressed. OnHighlight then lights either the plain highlight or
 * the rune-frame highlight to match the recorded rune.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillIconUI : MonoBehaviour {
    public Button button = null;
    public GameObject imageHighlight = null;
    public GameObject imageRuneFrame = null;     // normal attack use
    public GameObject imageRuneFrameHighlight = null;   // normal attack use
    public Image imageRune = null;
    public Sprite[] spriteRuneImage = new Sprite[5];
    private RuneType currentRune;

    public void Setup(RuneType type = RuneType.none, bool enableButton = true) {
        currentRune = type;

        if (currentRune == RuneType.none) {
            imageHighlight.SetActive(false);
            imageRuneFrame.SetActive(false);    // normal attack use
        } else {
            imageHighlight.SetActive(false);
            imageRuneFrame.SetActive(true);     // normal attack use
            // The rune's integer value indexes spriteRuneImage directly, so it must fall within
            // the array, which has five slots by default.
            imageRune.sprite = spriteRuneImage[(int)type];
        }

        button.interactable = enableButton;
    }

    public void OnHighlight() {
        if (currentRune == RuneType.none) {
            imageHighlight.SetActive(true);
        } else {
            imageRuneFrameHighlight.SetActive(true);
        }
    }
}
