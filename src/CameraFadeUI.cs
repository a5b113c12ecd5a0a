/*
 * Covers the battle view with the canvas group's overlay while objects tagged BattleCamera are
 * turned off, and uncovers it while turning them back on. Setup(false) fades the overlay to opaque
 * (or sets it at once), then finds and deactivates the tagged cameras and keeps them in
 * listCamera. Setup(true) reactivates that stored list, fades the overlay out and closes this UI
 * through UIManager. onFinished runs when the tween completes, or immediately when fading is off.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CameraFadeUI : ZalvanoUIBase
{
    public CanvasGroup canvasGroup;
    /// <summary>
    /// Filled only by the hiding path, so the showing path turns back on exactly the objects that
    /// were turned off, without searching again.
    /// </summary>
    GameObject[] listCamera;
    
    /// <summary>
    /// 開啟或關閉所有Camera, true表示淡入-開啟所有camera, false表示淡出-關閉所有camera
    /// </summary>
    /// <param name="enableAllCamera"></param>
    public void Setup(bool enableAllCamera,bool fadeEffect = true, Action onFinished = null)
    {
        if (enableAllCamera)
        {
            // 開啟所有camera
            foreach (var item in listCamera)
            {
                item.SetActive(true);
            }

            if (fadeEffect)
            {
                canvasGroup.alpha = 1;
                LeanTween.alphaCanvas(canvasGroup, 0, 0.3f).setOnComplete(() =>
                {
                    UIManager.instance.CloseUI(gameObject, null, UIManager.TransferEffect.FADE);

                    if (onFinished != null)
                        onFinished();
                });
            }
            else
            {
                canvasGroup.alpha = 0;
                UIManager.instance.CloseUI(gameObject, null, UIManager.TransferEffect.FADE);
                if (onFinished != null)
                {
                    onFinished();
                }
            }
        }
        else
        {   
            if (fadeEffect)
            {
                LeanTween.alphaCanvas(canvasGroup, 1, 0.3f).setOnComplete(() =>
                {


                    // The search runs only once the overlay is fully opaque, so the cameras
                    // disappear behind it rather than visibly.
                    listCamera = GameObject.FindGameObjectsWithTag("BattleCamera");

                    foreach (var item in listCamera)
                    {
                        item.SetActive(false);
                    }

                    if (onFinished != null)
                        onFinished();
                });
            }
            else
            {
                // 關閉所有camera
                canvasGroup.alpha = 1;

                listCamera = GameObject.FindGameObjectsWithTag("BattleCamera");

                foreach (var item in listCamera)
                {
                    item.SetActive(false);
                }

                if (onFinished != null)
                    onFinished();
            }
            
        }
    }
}
