// The scene the game's scripts run in, built as a scene file would be: objects, their components
// and inspector values, then started. Missing art is blank placeholder textures.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The caller of the dialogs and of the rewarded video: it prints what it is told.
/// </summary>
public class Caller : MonoBehaviour
{
    /// <summary>
    /// These methods are private but are reached by name through SendMessage, for example when
    /// RequesterInfoOK sends its Func to its Go.
    /// </summary>
    void result(bool success)
    {
        Console.WriteLine("Caller: result " + success);
    }

    void canGameBeRestartedWithSameCharactersYes()
    {
        Console.WriteLine("Caller: game restarts with the same characters");
    }
}

public static class GameScene
{
    public const string BundleIdentifier = "com.dormeza.ludo3d";

    /// <summary>
    /// Builds and starts the scene; returns its objects by name.
    /// </summary>
    public static Dictionary<string, GameObject> Build()
    {
        // Set before the components are built; the bundle identifier is also the prefix of the
        // product ids below.
        Application.version = "1.2.0";
        Application.identifier = BundleIdentifier;
        // Coins are seeded at 150 only when the key is missing, so a saved balance carries over
        // between runs.
        if (!PlayerPrefs.HasKey("Coins"))
        {
            PlayerPrefs.SetInt("Coins", 150);
            PlayerPrefs.Save();
        }
        var scene = new Dictionary<string, GameObject>();
        var toActivate = new List<GameObject>();
        // Every object is created inactive, so no component starts before its fields are set; the
        // ones marked active are switched on together at the end. TryAdd keeps only the first
        // object of a name: "Header" in the map is the one under BuyAllCharacters, not the one
        // under BuyOrTryAgain.
        GameObject Add(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent.transform);
            // An object created with active false stays off, and any active children added under
            // it stay hidden in the hierarchy until it is shown.
            if (active) toActivate.Add(go);
            scene.TryAdd(name, go);
            return go;
        }
        UILabel Label(string name, GameObject parent)
        {
            return Add(name, parent).AddComponent<UILabel>();
        }
        Texture2D Blank()
        {
            // Makes a 64x64 ARGB32 texture with no mipmaps wherever an image field needs a value.
            return new Texture2D(64, 64, TextureFormat.ARGB32, false);
        }

        var gameFunctions = Add("GameFunctions").AddComponent<GameFunctions>();
        gameFunctions.bundleIdentifier = BundleIdentifier;
        gameFunctions.iTunesID = "1111111111";
        gameFunctions.gameName = "Ludo 3D";
        gameFunctions.versionCheckOnline = true;
        // The prices are read from the store controller's products, looked up by the bundle
        // identifier plus a suffix, and stored in static fields.
        GameFunctions.price2Hints = SIS.IAPManager.controller.products.WithID(BundleIdentifier + ".2hints").metadata.localizedPriceString;
        GameFunctions.price5Hints = SIS.IAPManager.controller.products.WithID(BundleIdentifier + ".5hints").metadata.localizedPriceString;
        // On the first pass Panel-Purchase is missing and gets created; on the second pass it is
        // found, so both buttons hang under the same panel.
        foreach (var hints in new[] { "Button-2Hints", "Button-5Hints" })
            Label("Label-Price", Add("Price", Add(hints, scene.GetValueOrDefault("Panel-Purchase") ?? Add("Panel-Purchase"))));

        Add("Caller").AddComponent<Caller>();
        Add("CoinHandler").AddComponent<CoinHandler>();
        Add("LudoGame").AddComponent<guiController>();

        var characterList = Add("CharacterList").AddComponent<CharacterList>();
        characterList.characterNames = new[] { "Fox", "Owl", "Red Panda" };
        // Builds one inactive prefab per name, at the same index, each with an Animator. The
        // prefabs are neither in the map nor in toActivate, so they stay inactive.
        characterList.characterPrefabs = Array.ConvertAll(characterList.characterNames, name =>
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.AddComponent<Animator>();
            return prefab;
        });
        // A single animator controller is shared by both character dialogs.
        var animations = new RuntimeAnimatorController { name = "CharChooserAnimations" };
        var chooser = Add("CharacterChooser");

        // The dialog starts hidden, and it names itself as requesterGO.
        var buyAll = Add("BuyAllCharacters", null, false).AddComponent<BuyAllCharacters>();
        buyAll.requesterGO = buyAll.gameObject;
        buyAll.headerText = Label("Header", buyAll.gameObject);
        buyAll.priceText = Label("Price", buyAll.gameObject);
        buyAll.priceUnlockAll = Label("PriceUnlockAll", buyAll.gameObject);
        buyAll.characterList = characterList;
        buyAll.animalAnimations = animations;
        buyAll.chooserPanel = chooser;
        // Only this CharacterWidget and its SelectCharacter are reachable by name; the copies
        // added for BuyOrTryAgain lose to them in TryAdd.
        Add("SelectCharacter", Add("CharacterWidget", buyAll.gameObject));

        var tryAgain = Add("BuyOrTryAgain", null, false).AddComponent<BuyOrTryAgain>();
        tryAgain.requesterGO = tryAgain.gameObject;
        tryAgain.headerText = Label("Header", tryAgain.gameObject);
        tryAgain.priceText = Label("Price", tryAgain.gameObject);
        // The coin and video sections are separate children, so each can be shown or hidden on its
        // own.
        tryAgain.coinSection = Add("CoinSection", tryAgain.gameObject);
        tryAgain.use100coins = Label("Use100Coins", tryAgain.coinSection);
        tryAgain.videoSection = Add("VideoSection", tryAgain.gameObject);
        tryAgain.lookVideo = Label("LookVideo", tryAgain.videoSection);
        tryAgain.characterList = characterList;
        tryAgain.animalAnimations = animations;
        Add("SelectCharacter", Add("CharacterWidget", tryAgain.gameObject));

        var boards = Add("BuyPremiumBoards", null, false).AddComponent<BuyPremiumBoards>();
        boards.requesterGO = boards.gameObject;
        boards.priceText = Label("Price", boards.gameObject);

        var quickMessage = Add("Panel-QuickMessage").AddComponent<QuickMessage>();
        // Each panel's window starts hidden and is shown by its open method, or by updateAvailable
        // in the case of UpdateAvailable.
        quickMessage.window = Add("QuickMessageWindow", quickMessage.gameObject, false);
        quickMessage.infoText = Label("Info", quickMessage.window);
        var requester = Add("Panel-RequesterInfoOK").AddComponent<RequesterInfoOK>();
        requester.window = Add("RequesterWindow", requester.gameObject, false);
        requester.infoText = Label("Info", requester.window);
        var update = Add("Panel-UpdateAvailable").AddComponent<UpdateAvailable>();
        update.window = Add("UpdateWindow", update.gameObject, false);
        update.updateTypeText = Label("UpdateType", update.window);

        var sharing = Add("Sharing").AddComponent<SharingTS>();
        // UI Root is created inactive and is not switched on when the scene starts.
        sharing.uiRoot = Add("UI Root", null, false);
        Add("Social").AddComponent<Social>().sharePic = Blank();
        Add("StansAdController").AddComponent<StansAdController>();
        Add("AppInfo").AddComponent<AppInfo>();

        var playServices = Add("tsPlayServices").AddComponent<tsPlayServices>();
        playServices.achievementsIds = new[] { "CgkIachievement_first_win", "CgkIachievement_ten_wins", "CgkIachievement_all_boards" };
        // giftNames and giftIcons are parallel arrays: each gift's icon sits at the same index as
        // its name.
        playServices.giftNames = new[] { "Coins", "Lives" };
        playServices.giftIcons = new[] { Blank(), Blank() };
        playServices.achievementButton = Add("AchievementsButton", null, false);
        playServices.newAchievementIcon = Add("NewAchievementIcon", null, false);
        playServices.newAchievementLabel = Label("Count", playServices.newAchievementIcon);

        // A parent is always added before its children, so parents are switched on first, and
        // every component starts with all its fields already set.
        foreach (var go in toActivate)
            go.SetActive(true);
        // The map is what Program uses to turn typed object names into objects.
        return scene;
    }
}
