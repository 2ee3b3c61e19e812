/*
 * Drives the purchase dialogs and the quick-message panel of a started scene, then checks three
 * things: what they print, where windows sit, and which answer reaches the calling object. Each
 * Send string names a scene object, a message and an optional argument, and Send returns what was
 * printed. Run captures what a direct call prints, such as a store success reported through
 * IAPManager. A dialog opened with Go=Caller;Func=result reports its outcome as a "Caller: result"
 * line. That line says True after a purchase or coin use and False when the dialog is closed
 * unpaid.
 */
using System.Collections;
using SIS;
using UnityEngine;
using Xunit;

public class DialogTests : SceneTest
{
    /// <summary>
    /// Appended to a dialog name, this opens the dialog with Caller as the object to answer and
    /// result as the method to call. The character name that follows becomes the last parameter.
    /// </summary>
    const string Open = " open Go=Caller;Func=result;charName=";

    /// <summary>
    /// Returns the name of the single character model under the dialog's character slot. The slot
    /// must hold exactly one child, so a model left beside a newer one fails here.
    /// </summary>
    string Character(string dialog)
    {
        var slot = GameObject.Find(dialog + "/CharacterWidget/SelectCharacter").transform;
        Assert.Equal(1, slot.childCount);
        return slot.GetChild(0).gameObject.name;
    }

    [Fact]
    public void BuyAllCharactersShowsPricesAndAnswersUnpaid()
    {
        Start();
        string shown = Send("BuyAllCharacters" + Open + "Red Panda;callFrom=ResultScreen");
        Assert.Contains("[BuyAllCharacters/Header] Continue using 'Red Panda'", shown);
        Assert.Contains("[BuyAllCharacters/Price] 1\n", shown);
        Assert.Contains("[BuyAllCharacters/PriceUnlockAll] 4,99\u00a0€", shown);
        Assert.Equal("Red Panda", Character("BuyAllCharacters"));

        // Opened from Menu with Unicorn, the dialog shows an empty name in a "Use" header and Fox
        // in the widget, so the name passed in is not what is displayed.
        shown = Send("BuyAllCharacters" + Open + "Unicorn;callFrom=Menu");
        Assert.Contains("[BuyAllCharacters/Header] Use ''", shown);
        Assert.Equal("Fox", Character("BuyAllCharacters"));

        // The store message must print before the failure. While the requester is up, the
        // character chooser sits at y -3000, and OK puts it back at 0.
        string failed = Send("BuyAllCharacters buttonPurchase");
        Assert.True(failed.IndexOf("Contacting store...") < failed.IndexOf("Purchase failed: ProductUnavailable"));
        Assert.False(scene["QuickMessageWindow"].activeSelf);
        Assert.Equal(-3000, scene["CharacterChooser"].transform.localPosition.y);
        Send("Panel-RequesterInfoOK buttonOK");
        Assert.Equal(0, scene["CharacterChooser"].transform.localPosition.y);
        Assert.False(scene["RequesterWindow"].activeSelf);

        // Closing without a purchase answers the caller with False and hides the dialog.
        Assert.Contains("Caller: result False", Send("BuyAllCharacters exitButton"));
        Assert.False(scene["BuyAllCharacters"].activeSelf);
    }

    [Fact]
    public void PurchaseAnswersReachOnlyTheDialogsTheyConcern()
    {
        Start();
        Send("BuyAllCharacters" + Open + "Fox");
        // A cancelled purchase prints no failure and opens no requester, unlike the
        // ProductUnavailable failure just below.
        Assert.DoesNotContain("Purchase failed", Send("BuyAllCharacters purchaseFailed UserCancelled"));
        Assert.False(scene["RequesterWindow"].activeSelf);
        Assert.Contains("Purchase failed: ProductUnavailable", Send("BuyAllCharacters" + Open + "Red Panda", "BuyAllCharacters buttonPurchase"));
        // A success sent straight to the dialog reaches no caller, whereas the same product
        // completed through IAPManager further down answers exactly once.
        Assert.DoesNotContain("Caller", Send("BuyAllCharacters purchaseSuccessfull " + GameScene.BundleIdentifier + ".unlockall"));

        Send("BuyPremiumBoards open Go=Caller;Func=result");
        // With both dialogs open, a removeads success answers neither of them and closes neither.
        string other = Run(() => IAPManager.SucceedPurchaseForTest(GameScene.BundleIdentifier + ".removeads"));
        Assert.DoesNotContain("Caller", other);
        Assert.True(scene["BuyAllCharacters"].activeSelf && scene["BuyPremiumBoards"].activeSelf);

        // unlockall answers once and closes only BuyAllCharacters, leaving BuyPremiumBoards open
        // for its own product.
        string unlocked = Run(() => IAPManager.SucceedPurchaseForTest(GameScene.BundleIdentifier + ".unlockall"));
        Assert.Equal(1, Count(unlocked, "Caller: result True"));
        Assert.False(scene["BuyAllCharacters"].activeSelf);
        Assert.True(scene["BuyPremiumBoards"].activeSelf);

        // The boards purchase also shows a quick message placed at y 250 before it answers True.
        string boards = Run(() => IAPManager.SucceedPurchaseForTest(GameScene.BundleIdentifier + ".unlockpremiumboards"));
        Assert.Contains("[Panel-QuickMessage/QuickMessageWindow/Info] Premium boards unlocked!", boards);
        Assert.Equal(250, scene["QuickMessageWindow"].transform.localPosition.y);
        Assert.Contains("Caller: result True", boards);
        Assert.False(scene["BuyPremiumBoards"].activeSelf);

        // BuyOrTryAgain, by contrast, accepts removeads as its purchase and answers True.
        Send("BuyOrTryAgain" + Open + "Owl");
        Assert.Contains("Caller: result True", Run(() => IAPManager.SucceedPurchaseForTest(GameScene.BundleIdentifier + ".removeads")));
        Assert.False(scene["BuyOrTryAgain"].activeSelf);
    }

    [Fact]
    public void QuickMessageHidesItselfAndANewerMessageStartsItsTimeAgain()
    {
        Start();
        var window = scene["QuickMessageWindow"];
        scene["Panel-QuickMessage"].SendMessage("open", new Hashtable { { "Info", "first" }, { "Placement", "Top" } });
        // A condition that never holds lets the engine run the whole span, so the second message
        // comes 1.5 s after the first.
        EngineHost.Run(() => false, 1.5f);
        scene["Panel-QuickMessage"].SendMessage("open", new Hashtable { { "Info", "second" }, { "Placement", "Top" } });
        EngineHost.Run(() => false, 1);
        // At 2.5 s after the first message the window is still shown, so the second message
        // restarted the timer. It must then hide within 2 more seconds.
        Assert.True(window.activeSelf);
        Assert.True(EngineHost.Run(() => !window.activeSelf, 2));
    }

    [Fact]
    public void BuyOrTryAgainOffersCoinsThenVideoThenOnlyThePurchase()
    {
        Start();
        string coins = Send("BuyOrTryAgain" + Open + "Owl");
        Assert.Contains("[BuyOrTryAgain/CoinSection/Use100Coins] Use 100 coins to play with 'Owl' for one game ?", coins);
        Assert.Contains("[BuyOrTryAgain/Price] 0,99\u00a0€", coins);
        Assert.False(scene["VideoSection"].activeSelf);
        Assert.Contains("Caller: result True", Send("BuyOrTryAgain buttonUse100Coins"));
        // The 100 coins come off the saved funds, leaving 50.
        Assert.Equal(50, DBManager.GetFunds("Coins"));

        // The second opening, for Fox, offers a video and hides the coin section.
        Assert.Contains("Watch a video to play with 'Fox'", Send("BuyOrTryAgain" + Open + "Fox"));
        Assert.False(scene["CoinSection"].activeSelf);
        string video = Send("BuyOrTryAgain buttonLookvideo");
        // Watching a video answers False to result first, then the reward asks for a restart with
        // the same characters, and the dialog closes.
        Assert.True(video.IndexOf("Caller: result False") < video.IndexOf("Caller: game restarts with the same characters"));
        Assert.False(scene["BuyOrTryAgain"].activeSelf);

        // An unfinished video hides the dialog behind a requester, and OK on that requester shows
        // the dialog again. A finished video answers True.
        Assert.Contains("The video did not finish", Send("BuyOrTryAgain resultsFromVideoRewards false"));
        Assert.False(scene["BuyOrTryAgain"].activeSelf);
        Send("Panel-RequesterInfoOK buttonOK");
        Assert.True(scene["BuyOrTryAgain"].activeSelf);
        Assert.Contains("Caller: result True", Send("BuyOrTryAgain resultsFromVideoRewards true"));

        // With no ad fill and the video reloaded, neither coins nor a video is offered, leaving
        // only the purchase, which is declined here.
        GoogleMobileAd.NoFill = true;
        Run(GoogleMobileAd.LoadRewardedVideo);
        Send("BuyOrTryAgain" + Open + "Fox");
        Assert.False(scene["CoinSection"].activeSelf || scene["VideoSection"].activeSelf);
        Assert.Contains("Purchase failed: PaymentDeclined", Send("BuyOrTryAgain buttonPurchase"));
        Assert.Contains("Caller: result False", Send("BuyOrTryAgain exitButton"));
    }

    [Fact]
    public void BuyPremiumBoardsShowsTheStorePriceAndAnswersUnpaid()
    {
        Start();
        // The store price carries a non-breaking space before the euro sign, like the other
        // dialogs. A declined payment keeps the dialog open.
        Assert.Contains("[BuyPremiumBoards/Price] 1,99\u00a0€", Send("BuyPremiumBoards open Go=Caller;Func=result"));
        Assert.Contains("Purchase failed: PaymentDeclined", Send("BuyPremiumBoards buttonPurchase"));
        Assert.True(scene["BuyPremiumBoards"].activeSelf);
        Assert.Contains("Caller: result False", Send("BuyPremiumBoards exitButton"));
        Assert.False(scene["BuyPremiumBoards"].activeSelf);
    }
}
