// Stand-in for Google Mobile Ads (AdMob) rewarded video, old API (GoogleMobileAds.Api): an ad loads on the next frame (as a real load answers after the call) and, when shown, is watched to the end.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd m_instance;
        private bool m_loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new RewardBasedVideoAd();
                }
                return m_instance;
            }
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (request == null || string.IsNullOrEmpty(adUnitId))
            {
                Raise(OnAdFailedToLoad, new AdFailedToLoadEventArgs { Message = "Invalid request" });
                return;
            }
            // Any request with a non-empty ad unit id loads, and no ad is fetched.
            MovementEffects.Timing.RunCoroutine(LoadNextFrame());
        }

        private IEnumerator<float> LoadNextFrame()
        {
            yield return MovementEffects.Timing.WaitForOneFrame;
            m_loaded = true;
            Raise(OnAdLoaded, EventArgs.Empty);
        }

        public void Show()
        {
            if (!m_loaded)
            {
                return;
            }
            m_loaded = false;
            // The reward is granted at once with a fixed type and amount. AdMob takes both from
            // the ad unit's settings, once the user has watched the ad.
            Raise(OnAdRewarded, new Reward { Type = "reward", Amount = 1 });
            Raise(OnAdClosed, EventArgs.Empty);
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
