/*
 * Tests sharing, the social message, ads, play-services achievements and gifts by starting the
 * scene, typing command lines and checking the printed output and the stored preferences. Most
 * tests rely on Start having run, since Send and Component use the scene it builds. Some
 * assertions depend on earlier steps in the same test, such as a second unlock printing nothing
 * because the first one stored its key.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ServicesTests : SceneTest
{
    string SocialMessage
    {
        // Reads a non-public instance field by reflection; if the field is renamed, GetField
        // returns null and the getter throws.
        get { return (string)typeof(Social).GetField("socialMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Component<Social>("Social")); }
    }

    [Fact]
    public void SharingTakesAScreenshotShowsTheUiAndSharesThroughTheChooser()
    {
        Start();
        // Starting the scene alone is expected to save the screenshot file in the persistent data
        // folder.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "GamePic.png")));
        Assert.True(scene["UI Root"].activeSelf);
        string shared = Send("Sharing share Come and play");
        Assert.Contains("Android:   putExtra android.content.Intent.EXTRA_TEXT = Come and play", shared);
        Assert.Contains("Android:   putExtra android.content.Intent.EXTRA_STREAM = android.net.Uri.parse(file://" + Application.persistentDataPath + "/GamePic.png)", shared);
        Assert.Contains("Android:   setType image/png", shared);
        Assert.Contains("Android: com.unity3d.player.UnityPlayer.currentActivity.startActivity(android.content.Intent.createChooser(android.content.Intent, Share MEEEE))", shared);
        // The analytics event must be the final printed line, after the share intent has been
        // started.
        Assert.EndsWith("Analytics: Share-PressedShareButton\n", shared);
    }

    [Fact]
    public void SocialBuildsTheShareMessageAndSharesThePicture()
    {
        Start();
        Assert.Equal("Check out this game: 'Ludo 3D'\n\nAndroid: https://play.google.com/store/apps/details?id=com.dormeza.ludo3d\niPhone/iPad: https://itunes.apple.com/app/id1111111111", SocialMessage);
        var functions = Component<GameFunctions>("GameFunctions");
        functions.bitlyAndroid = "https://bit.ly/ludo-android";
        // The message is rebuilt only when Start is delivered again, which is why the changed
        // short link shows up only after this line.
        Send("Social Start");
        Assert.Contains("Android: https://bit.ly/ludo-android\niPhone/iPad: https://itunes", SocialMessage);
        // With the store flag on, the message switches to a different template that includes the
        // store link.
        functions.isAmasonStore = true;
        Send("Social Start");
        Assert.Equal("New Cool Game: 'Ludo 3D' , Amazon Store: https://www.amazon.com/gp/mas/dl/android?p=com.dormeza.ludo3d", SocialMessage);

        Assert.Contains("EXTRA_TEXT = New Cool Game: 'Ludo 3D' , Amazon Store: ", Send("Social openNativeShare"));
        functions.isAmasonStore = false;
        // Native sharing without the store flag uses its own text, which includes the short link
        // set above.
        string plain = Send("Social openNativeShare");
        Assert.Contains("EXTRA_TEXT = I am playing 'Ludo 3D Multiplayer'. iPhone/iPad: https://itunes.apple.com/app/id1111111111 , Android: https://bit.ly/ludo-android", plain);
        byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Ludo 3D.png"));
        // Only the first four bytes are compared, to check that a picture file was written with
        // the expected header.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);

        OnlinePlay.username = "Rita#0042";
        // A username with a '#' suffix appears in the shared text with only the part before the
        // '#'.
        Assert.Contains("Multiplayer'. Add my username: Rita  ,iOS: ", Send("Social openNativeShare"));
    }

    [Fact]
    public void AdControllerLoadsReloadsRetriesAndRelaysRewards()
    {
        string started = Start();
        Assert.Contains("GoogleMobileAd: initialized", started);
        Assert.Contains("AdMob Interstitial AD is loaded", started);
        Assert.Contains("AdMob Rewarded Video AD is loaded", started);
        // After an interstitial is closed, the controller loads a new one before Run returns.
        string reloaded = Run(GoogleMobileAd.ShowInterstitialAd);
        Assert.Contains("Interstitial AD is Opened", reloaded);
        Assert.Contains("Interstitial AD is Closed\nStansAdController: AdMob Interstitial AD is loaded", reloaded);

        GoogleMobileAd.NoFill = true;
        // With NoFill set, closing once leads to three failed loads of the interstitial, not just
        // one.
        Assert.Equal(3, Count(Send("StansAdController OnInterstisialsClosed"), "Interstitial AD FAILED LOADING"));
        Assert.Contains("FAILED LOADING with error code: 3", Run(GoogleMobileAd.LoadRewardedVideo));

        GoogleMobileAd.NoFill = false;
        // After the scene is reloaded, a newly added controller should print exactly one
        // successful interstitial load.
        EngineHost.LoadScene();
        string again = Run(() => new GameObject("StansAdController").AddComponent<StansAdController>());
        Assert.Equal(1, Count(again, "Interstitial AD is loaded"));
    }

    [Fact]
    public void PlayServicesConnectShowAchievementsAndUnlockThemOnce()
    {
        // Seeding the stored achievement count before Start makes the icon show 2, and opening the
        // achievements screen later leaves 3 stored.
        PlayerPrefs.SetInt("NumAchievements", 1);
        string started = Start();
        Assert.Contains("[NewAchievementIcon/Count] 2", started);
        Assert.Contains("Connected player, playerId: ", started);
        Assert.True(scene["AchievementsButton"].activeSelf);

        Assert.Contains("achievements screen", Send("tsPlayServices openAchievements"));
        Assert.False(scene["NewAchievementIcon"].activeSelf);
        Assert.Equal(3, PlayerPrefs.GetInt("NumAchievements"));

        string unlocked = Send("tsPlayServices unlockAchievementAndroid 1");
        Assert.Contains("Analytics: AchievementDone_1", unlocked);
        Assert.Contains("Achievement Updated with Id: CgkIachievement_ten_wins\n status: STATUS_OK", unlocked);
        Assert.True(PlayerPrefs.HasKey("Achievement_1"));
        // The stored Achievement_1 key blocks a repeated unlock, so the second attempt prints
        // nothing.
        Assert.Equal(string.Empty, Send("tsPlayServices unlockAchievementAndroid 1"));

        Send("tsPlayServices disconnect");
        // While disconnected, an unlock sends no analytics and stores no key, and the player
        // details report not connected.
        string offline = Send("tsPlayServices unlockAchievementAndroid 2", "tsPlayServices showPlayerDetails");
        Assert.DoesNotContain("Analytics", offline);
        Assert.False(PlayerPrefs.HasKey("Achievement_2"));
        Assert.Contains("AndroidMessage: Player details: NOT CONNECTED", offline);
        Assert.Contains("achievements reset", Send("tsPlayServices forTesting"));
    }

    [Fact]
    public void PlayServicesSendGiftsInvitesAndOpenPendingRequests()
    {
        Start();
        // Sending a gift of a name that does not exist still goes through, and its output reports
        // that the gift is missing.
        string gifts = Send("tsPlayServices sendGift Lives", "tsPlayServices sendWish Coins", "tsPlayServices sendGift Gems");
        Assert.Contains("GIFT request 1: 'Here is some Lives'", gifts);
        Assert.Contains("WISH request 0: 'I need some Coins, please send me some'", gifts);
        Assert.Contains("Gift Send Result:  RESULT_SUCCEEDED", gifts);
        Assert.Contains("Gift named: Gemsdoes not exist", gifts);

        string pending = Send("tsPlayServices disconnect", "tsPlayServices connect");
        Assert.Contains("There are 2 available", pending);
        Assert.Contains("OnGameRequestAccepted - payload Lives is accepted", pending);
        // Pending requests are reported only on the first reconnect; the one after that has none
        // left.
        Assert.DoesNotContain("There are", Send("tsPlayServices disconnect", "tsPlayServices connect"));

        // Invitation data exists only after an invite has been sent, so the same command gives
        // different output before and after.
        Assert.Contains("No invitation data found", Send("tsPlayServices GetAppInvite"));
        Assert.Contains("Invitation was sent to 1 people", Send("tsPlayServices SendAppInvite"));
        Assert.Contains("Invitation Deep Link: http://studio.example/", Send("tsPlayServices GetAppInvite"));
        Assert.Contains("AndroidMessage: Accounts Loaded: Device contains following google accounts:", Send("tsPlayServices listAccounts"));
        Assert.Contains("AndroidMessage: Player details: Player Id: ", Send("tsPlayServices showPlayerDetails"));
        Assert.Contains("Play Services: Token Loaded - ", Send("tsPlayServices loadOAuthToken"));
    }
}
