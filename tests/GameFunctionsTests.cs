/*
 * Starts the scene and drives the GameFunctions component, either by text commands through Send or
 * directly through Functions. It then checks printed output, saved preferences and the last web
 * request. VersionText sets what the version check downloads, and null makes the download fail
 * with 404. This lets one test walk through newer, older and missing versions by resetting the
 * engine between starts.
 */
using System;
using ChartboostSDK;
using SIS;
using UnityEngine;
using Xunit;

public class GameFunctionsTests : SceneTest
{
    /// <summary>
    /// Looked up again on each access, so it follows the component of whichever scene is current
    /// after a reset.
    /// </summary>
    GameFunctions Functions
    {
        get { return Component<GameFunctions>("GameFunctions"); }
    }

    [Fact]
    public void AppInfoLogsThePackageInfoOnce()
    {
        string started = Start();
        Assert.Equal(1, Count(started, "App Info Loaded:"));
        Assert.Contains("versionName: 1.2.0\n", started);
        // The package name is printed straight after its label, with no separator.
        Assert.Contains("packageNamecom.dormeza.ludo3d\n", started);
    }

    [Fact]
    public void GameFunctionsStartKeepsItselfCachesAdsAndStoresTheFirstVersion()
    {
        // An existing first version must survive start-up. Once prefs are cleared, the current
        // 1.2.0 is stored instead.
        PlayerPrefs.SetString("firstVersion", "1.0.0");
        Start();
        Assert.Equal(GameScene.BundleIdentifier, Functions.androidID);
        Assert.True(Chartboost.hasInterstitial(CBLocation.HomeScreen));
        Assert.Equal("1.0.0", PlayerPrefs.GetString("firstVersion"));
        Assert.Equal("GET http://dormeza.example/progs/version/android/version.txt HTTP/1.1", LastRequest);
        // After a scene load the GameFunctions object is still found, while the scene's Caller
        // object is gone.
        EngineHost.LoadScene();
        Assert.NotNull(GameObject.Find("GameFunctions"));
        Assert.Null(GameObject.Find("Caller"));

        EngineHost.Reset();
        PlayerPrefs.DeleteAll();
        Start();
        Assert.Equal("1.2.0", PlayerPrefs.GetString("firstVersion"));
    }

    [Fact]
    public void VersionCheckTellsTheUpdatePanelAboutANewerVersion()
    {
        // Running 1.2.0, a 1.3.0 release forced from 1.2.5 covers this version, so the panel shows
        // forced. A 1.2.1 release forced only from 1.1 leaves the type empty but still names the
        // new version. An older 1.1.9 shows no panel.
        VersionText = "|VERSION:1.3.0|UPDATETYPE:forced|UPDATETYPEFROMVERSION:1.2.5|";
        Assert.Contains("[Panel-UpdateAvailable/UpdateWindow/UpdateType] forced", Start());
        Assert.True(scene["UpdateWindow"].activeSelf);

        VersionText = "|VERSION:1.2.1|UPDATETYPE:forced|UPDATETYPEFROMVERSION:1.1|";
        EngineHost.Reset();
        string flexible = Start();
        Assert.Contains("[Panel-UpdateAvailable/UpdateWindow/UpdateType] \n", flexible);
        Assert.Contains("Newest version: 1.2.1", flexible);

        VersionText = "|VERSION:1.1.9|UPDATETYPE:forced|UPDATETYPEFROMVERSION:1.1|";
        EngineHost.Reset();
        Assert.DoesNotContain("UpdateType", Start());
        Assert.False(scene["UpdateWindow"].activeSelf);

        // A null text makes the version request fail with 404, and the error is logged during
        // start-up.
        VersionText = null;
        EngineHost.Reset();
        Assert.Contains("Error occurred in checkVersionOnline2: Response status code does not indicate success: 404", Start());
    }

    [Fact]
    public void IsHigherThanComparesThePartsTheShorterHas()
    {
        Start();
        // Parts are compared as numbers, so 1.10 beats 1.9. When every part both strings share is
        // equal, only a longer first string counts as higher: 2.1.1 beats 2.1, but 2.1 does not
        // beat 2.1.0 and equal strings give false.
        Assert.True(Functions.isHigherThan("2.1.1", "2.1.0"));
        Assert.True(Functions.isHigherThan("2.2", "2.1"));
        Assert.True(Functions.isHigherThan("2.1.1", "2.1"));
        Assert.False(Functions.isHigherThan("2", "2.1"));
        Assert.False(Functions.isHigherThan("2.1", "2.1.0"));
        Assert.False(Functions.isHigherThan("2.1", "2.1"));
        Assert.True(Functions.isHigherThan("1.10", "1.9"));
        Assert.False(Functions.isHigherThan("1.9", "1.10.0"));
    }

    [Fact]
    public void InterstitialsRotateWithFallbacksUnlessRemoveAdsIsOwned()
    {
        Start();
        // Successive calls alternate between GoogleMobileAd and Chartboost interstitials. The
        // third call goes through Functions directly, so its output is not checked.
        Assert.Contains("GoogleMobileAd: showing interstitial", Send("GameFunctions showAd Menu"));
        Assert.Contains("Chartboost: showing interstitial", Send("GameFunctions showAd Menu"));
        Functions.showAd("Menu");
        string fallbacks = Capture(() =>
        {
            Functions.showAd("Menu");
            Functions.showAd("Menu");
        });
        // The printed counter reads 3, then 4, on the fourth and fifth calls. At 4, Chartboost
        // only caches a new ad and the GoogleMobileAd fallback has none loaded. The sixth call
        // wraps the counter to 0.
        Assert.Contains("adCounter=3\nChartboost: showing interstitial", fallbacks);
        Assert.Contains("adCounter=4\nChartboost: caching interstitial at Home Screen\nGoogleMobileAd: no interstitial loaded", fallbacks);
        Assert.Contains("adCounter=0", Send("GameFunctions showAd Menu"));

        // Owning removeads makes showAd print nothing at all.
        DBManager.SetPurchasedForTest(GameScene.BundleIdentifier + ".removeads", true);
        Assert.Equal(string.Empty, Send("GameFunctions showAd Menu"));
    }

    [Fact]
    public void RewardedVideoRewardsTheCallerOnce()
    {
        Start();
        string shown = Send("GameFunctions showRewardedVideo Go=Caller;Func=canGameBeRestartedWithSameCharactersYes");
        // The reward reaches the caller once, and a second rewarded event from the ad controller
        // does not pay again.
        Assert.Equal(1, Count(shown, "Caller: game restarts with the same characters"));
        Assert.DoesNotContain("Caller", Send("StansAdController HandleOnRewarded"));

        // With no fill, the reloaded video cannot be shown and the caller gets no reward.
        GoogleMobileAd.NoFill = true;
        Run(GoogleMobileAd.LoadRewardedVideo);
        Assert.DoesNotContain("Caller", Send("GameFunctions showRewardedVideo Go=Caller;Func=canGameBeRestartedWithSameCharactersYes"));
    }

    [Fact]
    public void StoreLinksOpenTheStoreAndSendAnalytics()
    {
        Start();
        // Each link opens the store first and then logs its analytics event.
        Assert.Equal("OpenURL: market://details?id=com.dormeza.ludo3d\nAnalytics: MainMenu_Rate\n", Send("Social rateButton"));
        Assert.Equal("OpenURL: http://play.google.com/store/apps/dev?id=DEVELOPER_ID\nAnalytics: MainMenu_MoreGames\n", Send("Social moreGames"));
    }

    [Fact]
    public void PriceLabelsShowHintPricesWithPlainSpaces()
    {
        Start();
        string labels = Send("GameFunctions setPriceLabels");
        // Unlike the purchase dialogs, these labels use a plain space before the euro sign.
        Assert.Contains("[Panel-Purchase/Button-2Hints/Price/Label-Price] 0,99 €\n", labels);
        Assert.Contains("[Panel-Purchase/Button-5Hints/Price/Label-Price] 1,99 €\n", labels);
    }

    [Fact]
    public void TimeFromAndToADateIsSignedSeconds()
    {
        Start();
        DateTime hourAgo = DateTime.Now.AddHours(-1);
        // Only whole minutes are passed, so up to 59 dropped seconds plus test time must fit
        // within the 60-second margin around 3600. The expiry time is the same span negated.
        Assert.InRange(Functions.timeFromStartDate(hourAgo.Year, hourAgo.Month, hourAgo.Day, hourAgo.Hour, hourAgo.Minute), 3540, 3660);
        Assert.InRange(Functions.timeToExpiredDate(hourAgo.Year, hourAgo.Month, hourAgo.Day, hourAgo.Hour, hourAgo.Minute), -3660, -3540);
    }

    [Fact]
    public void ResetPlayerPrefsKeepsOnlyTheListedKeys()
    {
        Start();
        PlayerPrefs.SetInt("NotifyGift", 1);
        PlayerPrefs.SetInt("h", 0);
        PlayerPrefs.SetInt("boot", -1);
        PlayerPrefs.SetString("Lang", "de");
        // NotifyGift, h and Lang survive the reset, while boot, Coins and firstVersion are
        // removed.
        Send("GameFunctions resetPlayerPrefs");
        Assert.Equal(1, PlayerPrefs.GetInt("NotifyGift"));
        Assert.True(PlayerPrefs.HasKey("h"));
        Assert.Equal("de", PlayerPrefs.GetString("Lang"));
        Assert.False(PlayerPrefs.HasKey("boot"));
        Assert.False(PlayerPrefs.HasKey("Coins"));
        Assert.False(PlayerPrefs.HasKey("firstVersion"));
    }
}
