/*
 * Connects the GoogleMobileAd plug-in's static interstitial and rewarded-video events to this
 * controller's handlers and starts the first load of each in Start. OnDestroy removes the same
 * handlers. An interstitial is reloaded after each close, and a failed load is retried while
 * interstitialRetries stays under three. A rewarded video is reloaded after each close but not
 * after a failure, and a finished video is passed to GameFunctions by SendMessage.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class StansAdController : MonoBehaviour
{
    /// <summary>
    /// Counts interstitial load failures in a row; a successful load sets it back to zero.
    /// </summary>
    private int interstitialRetries;

    public virtual void Start()
    {
        // The plug-in is initialised before any handler is added or any load starts.
        GoogleMobileAd.Init();
        GoogleMobileAd.OnInterstitialLoaded += OnInterstisialsLoaded;
        GoogleMobileAd.OnInterstitialOpened += OnInterstisialsOpen;
        GoogleMobileAd.OnInterstitialClosed += OnInterstisialsClosed;
        GoogleMobileAd.OnInterstitialFailedLoading += OnInterstitialFailedLoading;
        // The load starts only after the interstitial handlers are added, so its loaded or failed
        // event reaches them.
        GoogleMobileAd.LoadInterstitialAd();
        GoogleMobileAd.OnRewardedVideoLoaded += HandleOnRewardedVideoLoaded;
        GoogleMobileAd.OnRewardedVideoAdClosed += HandleOnRewardedVideoAdClosed;
        GoogleMobileAd.OnRewardedVideoAdFailedToLoad += HandleOnRewardedVideoAdFailedToLoad;
        GoogleMobileAd.OnRewarded += HandleOnRewarded;
        GoogleMobileAd.LoadRewardedVideo();
    }

    public virtual void OnDestroy()
    {
        // The plug-in's events are static, so a destroyed controller (a scene reload) leaves them
        // here; otherwise its handlers would still run beside the next controller's.
        GoogleMobileAd.OnInterstitialLoaded -= OnInterstisialsLoaded;
        GoogleMobileAd.OnInterstitialOpened -= OnInterstisialsOpen;
        GoogleMobileAd.OnInterstitialClosed -= OnInterstisialsClosed;
        GoogleMobileAd.OnInterstitialFailedLoading -= OnInterstitialFailedLoading;
        GoogleMobileAd.OnRewardedVideoLoaded -= HandleOnRewardedVideoLoaded;
        GoogleMobileAd.OnRewardedVideoAdClosed -= HandleOnRewardedVideoAdClosed;
        GoogleMobileAd.OnRewardedVideoAdFailedToLoad -= HandleOnRewardedVideoAdFailedToLoad;
        GoogleMobileAd.OnRewarded -= HandleOnRewarded;
    }

    public virtual void OnInterstisialsLoaded()
    {
        Debug.Log("StansAdController: AdMob Interstitial AD is loaded");
        interstitialRetries = 0;
    }

    public virtual void OnInterstisialsOpen()
    {
        Debug.Log("StansAdController: AdMob Interstitial AD is Opened");
    }

    public virtual void OnInterstisialsClosed()
    {
        Debug.Log("StansAdController: AdMob Interstitial AD is Closed");
        // Loading again after each close keeps the next interstitial ready.
        GoogleMobileAd.LoadInterstitialAd();
    }

    public virtual void OnInterstitialFailedLoading()
    {
        Debug.Log("StansAdController: AdMob Interstitial AD FAILED LOADING");
        interstitialRetries++;
        // Trace: failures one and two give counts 1 and 2 and retry; failure three gives 3 and
        // stops, so a run has the first attempt plus two retries.
        if (interstitialRetries < 3) GoogleMobileAd.LoadInterstitialAd();
    }

    public virtual void HandleOnRewardedVideoLoaded()
    {
        Debug.Log("StansAdController: AdMob Rewarded Video AD is loaded");
    }

    public virtual void HandleOnRewardedVideoAdClosed()
    {
        Debug.Log("StansAdController: AdMob Rewarded Video AD is Closed");
        // Loading again after each close keeps the next rewarded video ready.
        GoogleMobileAd.LoadRewardedVideo();
    }

    public virtual void HandleOnRewardedVideoAdFailedToLoad(int errorCode)
    {
        // Only logged; no reload is requested here, so after a failure no new rewarded video is
        // loaded here.
        Debug.Log(RuntimeServices.op_Addition("StansAdController: AdMob Rewarded Video AD FAILED LOADING with error code: ", errorCode));
    }

    public virtual void HandleOnRewarded(string id, int amount)
    {
        Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("StansAdController: AdMob Rewarded Video finished, REWARD USER with ", amount), "x "), id));
        // The reward itself comes from GameFunctions' giveVideoRewardToUser; id and amount are
        // only logged and not passed on.
        GameObject.Find("GameFunctions").SendMessage("giveVideoRewardToUser");
    }

    public virtual void Main()
    {
    }
}
