/*
 * Builds a share text from the game name and store identifiers held by the GameFunctions
 * component, and opens the Android share sheet with that text and a PNG copy of sharePic. Start
 * finds the GameFunctions object and caches it in gameFunctions, which openNativeShare reads, so
 * Start must run before any share. openNativeShare rebuilds the text with localized terms, writes
 * the image under the persistent data path, and sends an ACTION_SEND intent only outside the
 * editor. The rate and more-games buttons forward to GameFunctions by SendMessage.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityEngine.Analytics;

[Serializable]
public class Social : MonoBehaviour
{
    /// <summary>
    /// Its pixels are read with GetPixels, which needs the texture's import settings to allow
    /// reading.
    /// </summary>
    public Texture2D sharePic;

    /// <summary>
    /// Set by Start, replaced by openNativeShare unless the Amazon flag is set, and sent as the
    /// intent's EXTRA_TEXT.
    /// </summary>
    private string socialMessage;
    
    /// <summary>
    /// Cached only in Start; a share before Start has run finds it null.
    /// </summary>
    private GameObject gameFunctions;

    public virtual void Start()
    {
        gameFunctions = GameObject.Find("GameFunctions");
        // The default store link is built from androidID; a non-empty bitlyAndroid replaces it two
        // lines below.
        var androidLink = RuntimeServices.op_Addition("https://play.google.com/store/apps/details?id=", ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).androidID);
        var iosLink = RuntimeServices.op_Addition("https://itunes.apple.com/app/id", ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).iTunesID);
        if (((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyAndroid != string.Empty) androidLink = ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyAndroid;
        if (((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyIOS != string.Empty) iosLink = ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyIOS;
        // Gives the quoted game name followed by the Android and iPhone/iPad links, each on its
        // own line.
        socialMessage = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Check out this game: '", ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).gameName), "'\n\nAndroid: "), androidLink), "\niPhone/iPad: "), iosLink);
        // The Amazon flag replaces the whole text, so the iOS link is dropped and the Amazon link
        // is built from androidID.
        if (((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).isAmasonStore) socialMessage = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("New Cool Game: '", ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).gameName), "' , Amazon Store: https://www.amazon.com/gp/mas/dl/android?p="), ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).androidID);
    }

    public virtual void openNativeShare()
    {
        // The same link rule as Start is repeated because the message is rebuilt here with the
        // current links.
        var androidLink = RuntimeServices.op_Addition("https://play.google.com/store/apps/details?id=", ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).androidID);
        var iosLink = RuntimeServices.op_Addition("https://itunes.apple.com/app/id", ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).iTunesID);
        if (((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyAndroid != string.Empty) androidLink = ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyAndroid;
        if (((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyIOS != string.Empty) iosLink = ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).bitlyIOS;
        string username;
        // This rebuilds socialMessage on each share, replacing the text Start built, so the
        // localized terms follow the current language. Amazon builds keep the Amazon-only text.
        if (!((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).isAmasonStore)
        {
            // An empty username gives the localized text with only the iOS and Android links.
            if (OnlinePlay.username == string.Empty) socialMessage = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(I2.Loc.LocalizationManager.GetTermTranslation("SHARE_MESSAGE_PLAYING"), " '"), I2.Loc.LocalizationManager.GetTermTranslation("GAMENAME")), " 3D Multiplayer'. iPhone/iPad: "), iosLink), " , Android: "), androidLink);
            else
            {
                // The username is passed through guiController.stripUsernameCode on the LudoGame
                // object before it goes into the text, so that object must be in the scene.
                username = ((guiController) GameObject.Find("LudoGame").GetComponent(typeof(guiController))).stripUsernameCode(OnlinePlay.username);
                socialMessage = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(I2.Loc.LocalizationManager.GetTermTranslation("SHARE_MESSAGE_PLAYING"), " '"), I2.Loc.LocalizationManager.GetTermTranslation("GAMENAME")), " 3D Multiplayer'. "), I2.Loc.LocalizationManager.GetTermTranslation("ADDMYUSERNAME")), ": "), username), "  ,iOS: "), iosLink), " , Android: "), androidLink);
            }
        }
        // Logged on every press before any image work, so a share that fails later is still
        // counted.
        Analytics.CustomEvent("Share-PressedShareButton");
        // Copying into an uncompressed ARGB32 texture gives EncodeToPNG a format it can encode,
        // whatever format sharePic has.
        Texture2D tex = new Texture2D(sharePic.width, sharePic.height, TextureFormat.ARGB32, false);
        tex.SetPixels(0, 0, sharePic.width, sharePic.height, sharePic.GetPixels());
        tex.Apply();
        var bytes = tex.EncodeToPNG();
        // Only the PNG bytes are needed after encoding, so the temporary texture is freed at once
        // instead of piling up on each share.
        Destroy(tex);
        // The path is the persistent data path plus the game name and .png, so each share
        // overwrites the same file.
        string destination = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(Application.persistentDataPath, "/"), ((GameFunctions) GameObject.Find("GameFunctions").GetComponent(typeof(GameFunctions))).gameName), ".png");
        System.IO.File.WriteAllBytes(destination, bytes);
        // In the editor the PNG is still written but no intent is sent.
        if (!Application.isEditor)
        {
            var intentClass = new AndroidJavaClass("android.content.Intent");
            var intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", new object[] {intentClass.GetStatic<string>("ACTION_SEND")});
            var uriClass = new AndroidJavaClass("android.net.Uri");
            // The intent points at the written file through a file URI built from the same
            // destination path.
            var uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", new object[] {RuntimeServices.op_Addition("file://", destination)});
            intentObject.Call<AndroidJavaObject>("putExtra", new object[] {intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject});
            intentObject.Call<AndroidJavaObject>("putExtra", new object[] {intentClass.GetStatic<string>("EXTRA_TEXT"), socialMessage});
            intentObject.Call<AndroidJavaObject>("putExtra", new object[] {intentClass.GetStatic<string>("EXTRA_SUBJECT"), ((GameFunctions) gameFunctions.GetComponent(typeof(GameFunctions))).gameName});
            // The image/png type limits the chooser to apps that accept an image stream.
            intentObject.Call<AndroidJavaObject>("setType", new object[] {"image/png"});
            var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // Unity's current activity is the context that starts the chooser.
            var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            var chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", new object[] {intentObject, "Share MEEEE"});
            currentActivity.Call("startActivity", new object[] {chooser});
        }
    }

    /// <summary>
    /// The rating logic lives in GameFunctions' rateButtonPressed handler, reached by name through
    /// SendMessage.
    /// </summary>
    public virtual void rateButton()
    {
        GameObject.Find("GameFunctions").SendMessage("rateButtonPressed");
    }

    /// <summary>
    /// Forwards by name to GameFunctions' showOtherGames handler.
    /// </summary>
    public virtual void moreGames()
    {
        GameObject.Find("GameFunctions").SendMessage("showOtherGames");
    }

    public virtual void Main()
    {
    }
}
