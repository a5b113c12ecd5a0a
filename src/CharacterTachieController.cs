/*
 * Controls a battle portrait made of body, eye, mouth and optional apaka image layers.
 * SetAnimatorState routes a state name to the animator whose keyword the name contains. SetGrey
 * tints every layer to one grey level, and EnableAnimator pauses or resumes the eye and mouth
 * animators.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 戰鬥中出場的立繪控制
/// </summary>
public class CharacterTachieController : MonoBehaviour
{
    public Image imageCharacter;
    public Image imageEye_0;
    public Image imageMouth_0;
    public Image imageApaka;
    public Animator animatorEye_0;
    public Animator animatorMouth_0;
    public Animator animatorApaka;

    public void EnableAnimator(bool enable)
    {
        animatorEye_0.enabled = enable;
        animatorMouth_0.enabled = enable;
    }

    public void SetAnimatorState(string state, bool switchingEffect = false)
    {
        // The apaka check comes first, so a name containing both keywords goes to the apaka
        // animator. Eye and mouth states are skipped while switchingEffect is set, but apaka
        // states still play.
        if (state.Contains("apaka"))
        {
            animatorApaka.Play(state, 0);
        }
        else if (state.Contains("eye"))
        {
            if (!switchingEffect)
                animatorEye_0.Play(state);
        }
        else if (state.Contains("mouth"))
        {
            if (!switchingEffect)
                animatorMouth_0.Play(state);
        }
    }

    public void SetGrey(float value, bool tweenColor)
    {
        // A value of 1 leaves each layer at its own colors and 0.5 darkens it by half. With
        // tweenColor false the fade lasts 0 seconds and applies at once.
        Color greyColor = new Color(value, value, value);
        if (tweenColor)
        {
            imageCharacter.CrossFadeColor(greyColor, 0.1f, false, false);
            imageEye_0.CrossFadeColor(greyColor, 0.1f, false, false);
            imageMouth_0.CrossFadeColor(greyColor, 0.1f, false, false);
            if(imageApaka != null)
                imageApaka.CrossFadeColor(greyColor, 0.1f, false, false);
        }
        else
        {
            imageCharacter.CrossFadeColor(greyColor, 0, false, false);
            imageEye_0.CrossFadeColor(greyColor, 0, false, false);
            imageMouth_0.CrossFadeColor(greyColor, 0, false, false);
            if (imageApaka != null)
                imageApaka.CrossFadeColor(greyColor, 0, false, false);
        }
    }

    void OnHideAnimatorComplete(object param)
    {
        // Only a SpriteRenderer argument is handled: its alpha is set to 0 and its object is
        // deactivated. Any other argument is ignored.
        SpriteRenderer renderComp = param as SpriteRenderer;
        if (renderComp != null)
        {
            renderComp.color = new Color(renderComp.color.r, renderComp.color.g, renderComp.color.b, 0);
            renderComp.gameObject.SetActive(false);
        }
    }
}
