// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): prints what is requested; no ad is ever loaded unless a
// test's own call loads one (MarkLoaded); Show raises the ad's events on the next frame (a rewarded ad: reward, then
// closed; an interstitial: closed).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Host.Print("ads: initialized " + appId);
    }

    public class AdRequest
    {
        internal readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public override string ToString() => string.Join(" ", extras.Select(e => e.Key + "=" + e.Value));

        public class Builder
        {
            private readonly AdRequest request = new AdRequest();

            public Builder AddTestDevice(string deviceId) => this;

            public Builder AddExtra(string key, string value)
            {
                request.extras[key] = value;
                return this;
            }

            public AdRequest Build() => request;
        }
    }

    public enum AdPosition
    {
        Bottom = 1,
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class Reward : EventArgs
    {
    }

    /// <summary>What every ad of the stand-in shares: requests are printed and kept, nothing loads by itself.</summary>
    public abstract class Ad
    {
        public static readonly List<Ad> All = new List<Ad>();
        private readonly string kind;
        private bool loaded;

        protected Ad(string kind, string adUnitId)
        {
            this.kind = kind;
            All.Add(this);
        }

        public AdRequest LastRequest { get; private set; }
        public bool Destroyed { get; private set; }

        /// <summary>Only a test calls this: the ad counts as loaded.</summary>
        public void MarkLoaded() => loaded = true;

        public void LoadAd(AdRequest request)
        {
            LastRequest = request;
            Host.Print("ads: " + kind + " requested (" + request + ")");
        }

        public bool IsLoaded() => loaded && !Destroyed;

        public void Destroy() => Destroyed = true;

        protected bool TakeShown()
        {
            if (!IsLoaded()) return false;
            loaded = false;
            Host.Print("ads: " + kind + " shown");
            return true;
        }
    }

    public class BannerView : Ad
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base("banner", adUnitId) { }

        public void Hide() => Host.Print("ads: banner hidden");
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base("interstitial", adUnitId) { }

        public event EventHandler<EventArgs> OnAdClosed;

        public void Show()
        {
            if (TakeShown()) Host.Later(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }
    }

    public class RewardedAd : Ad
    {
        public RewardedAd(string adUnitId) : base("rewarded", adUnitId) { }

        public event EventHandler<Reward> OnUserEarnedReward;
        public event EventHandler<EventArgs> OnAdClosed;

        public void Show()
        {
            if (!TakeShown()) return;
            Host.Later(() =>
            {
                OnUserEarnedReward?.Invoke(this, new Reward());
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
