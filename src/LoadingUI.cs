/*
 * Loading screen with an ending mode: ED_Setup swaps both animations for a white background, and
 * CloseEdLoading fades the CanvasGroup out over five seconds before SceneManager closes the
 * loading UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingUI : ZalvanoUIBase
{
    public GameObject bgWhite;
    public GameObject aniZalvano;
    public GameObject aniLoading;

    public void ED_Setup()
    {
        aniZalvano.SetActive(false);
        aniLoading.SetActive(false);
        bgWhite.SetActive(true);    
    }

    public void CloseEdLoading()
    {
        CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(canvasGroup, 0, 5f).setOnComplete(() => {
            SceneManager.instance.CloseLoadingUI();
        });
    }
}
