/*
 * Plays the logo animation once its sound clip is ready, then loads the Bootup scene three seconds
 * later. The two public sound methods each play a clip as a one-shot on the same AudioSource, so
 * the clips can overlap.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
public class LogoScene : MonoBehaviour
{
    private static readonly int HASH_ANIM_LOGO = Animator.StringToHash("anim_SanctumLogo");

    AudioSource audioSource;

    [SerializeField]
    private Animator animator;
    [SerializeField]
    private AudioClip SOUND_FX_SANCTUM_LOGO;
    [SerializeField]
    private AudioClip SOUND_FX_SANCTUM_LOGO2;
    
	IEnumerator Start ()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.clip = SOUND_FX_SANCTUM_LOGO;
        // Checks again each frame until the clip reports isReadyToPlay, so the animation never
        // starts before its sound can play.
        while (!audioSource.clip.isReadyToPlay)
        {
            yield return new WaitForEndOfFrame();
        }
        animator.Play(HASH_ANIM_LOGO);
        // The three seconds are counted from the start of the animation, not from scene load.
        yield return new WaitForSeconds(3);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bootup");
    }

    public void OnAnimPlaySound_Logo()
    {
        audioSource.PlayOneShot(SOUND_FX_SANCTUM_LOGO);
    }

    public void OnAnimPlaySound_Logo2()
    {
        audioSource.PlayOneShot(SOUND_FX_SANCTUM_LOGO2);
    }
}
