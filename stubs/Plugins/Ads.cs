// Ad stand-ins for Chartboost and the AdMob plug-in (GoogleMobileAd): loads succeed on the next
// frame, AdMob's none when GoogleMobileAd.NoFill is set; showing raises opened and closed; a
// rewarded video raises OnRewarded and then closed. Nothing is shown but a line of text.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation HomeScreen = new CBLocation("Home Screen");

        readonly string name;

        CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class Chartboost
    {
        static readonly HashSet<CBLocation> cached = new HashSet<CBLocation>();

        public static void cacheInterstitial(CBLocation location)
        {
            Debug.Log("Chartboost: caching interstitial at " + location);
            Device.Later(() => cached.Add(location));
        }

        public static bool hasInterstitial(CBLocation location)
        {
            return cached.Contains(location);
        }

        /// <summary>
        /// Only removes the cached entry and logs a line, whereas the Chartboost SDK displays the
        /// interstitial on screen here.
        /// </summary>
        public static void showInterstitial(CBLocation location)
        {
            cached.Remove(location);
            Debug.Log("Chartboost: showing interstitial at " + location);
        }
    }
}

public static class GoogleMobileAd
{
    public static event Action OnInterstitialLoaded;
    public static event Action OnInterstitialOpened;
    public static event Action OnInterstitialClosed;
    public static event Action OnInterstitialFailedLoading;
    public static event Action OnRewardedVideoLoaded;
    public static event Action OnRewardedVideoAdClosed;
    public static event Action<int> OnRewardedVideoAdFailedToLoad;
    public static event Action<string, int> OnRewarded;

    /// <summary>
    /// The ad network has no ad to serve: every load fails.
    /// </summary>
    public static bool NoFill { get; set; }

    public static bool IsInterstitialReady { get; private set; }

    public static bool IsRewardedVideoReady { get; private set; }

    public static void Init()
    {
        Debug.Log("GoogleMobileAd: initialized");
    }

    public static void LoadInterstitialAd()
    {
        Device.Later(() =>
        {
            IsInterstitialReady = !NoFill;
            Device.Raise(NoFill ? OnInterstitialFailedLoading : OnInterstitialLoaded);
        });
    }

    public static void ShowInterstitialAd()
    {
        if (!IsInterstitialReady)
        {
            Debug.Log("GoogleMobileAd: no interstitial loaded");
            return;
        }
        IsInterstitialReady = false;
        Debug.Log("GoogleMobileAd: showing interstitial");
        Device.Raise(OnInterstitialOpened);
        Device.Later(() => Device.Raise(OnInterstitialClosed));
    }

    public static void LoadRewardedVideo()
    {
        Device.Later(() =>
        {
            IsRewardedVideoReady = !NoFill;
            if (NoFill) Device.Raise(OnRewardedVideoAdFailedToLoad, 3);
            else Device.Raise(OnRewardedVideoLoaded);
        });
    }

    public static void ShowRewardedVideo()
    {
        if (!IsRewardedVideoReady) return;
        IsRewardedVideoReady = false;
        Debug.Log("GoogleMobileAd: playing rewarded video");
        Device.Later(() =>
        {
            // The reward is always the fixed name "Reward" with amount 1, whereas the ad network
            // reports the reward configured for the ad unit.
            Device.Raise(OnRewarded, "Reward", 1);
            Device.Raise(OnRewardedVideoAdClosed);
        });
    }
}
