// Stand-in for Unity Ads, legacy API (UnityEngine.Advertisements): initializes at once, is always ready, and every ad shown is watched to the end, reported on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId)
        {
            isInitialized = !string.IsNullOrEmpty(gameId);
        }

        internal static void Reset()
        {
            isInitialized = false;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        /// <summary>
        /// No ad plays: the callback gets Finished a frame later whenever initialized, whereas
        /// Unity Ads reports how the player left a real ad.
        /// </summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            MovementEffects.Timing.RunCoroutine(ReportNextFrame(showOptions, result));
        }

        private static IEnumerator<float> ReportNextFrame(ShowOptions showOptions, ShowResult result)
        {
            yield return MovementEffects.Timing.WaitForOneFrame;
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(result);
            }
        }
    }
}
