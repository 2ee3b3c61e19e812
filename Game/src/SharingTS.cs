using System;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Takes a screenshot as the scene loads, then shows the UI. On Android it shares an image and a
/// message through the system share picker.
/// </summary>
[Serializable]
public class SharingTS : MonoBehaviour
{
    public GameObject uiRoot; //so not all objects need to be active at once
	private string pathToImage;
	private Texture2D myTexture;
		
	string screenshotFilename = "GamePic.png";	
			
	public virtual void Awake() {
		// Unity writes the file at the end of the frame, not at this call.
		Application.CaptureScreenshot(screenshotFilename);	
	}
	
	public virtual void Start () {
		uiRoot.SetActive(true); //this is run after the screen shot - puts up the UI of the game after the screenshot is made
	}
	
	public virtual void share(string socialMessage) {
		// Shares the screenshot taken in Awake. Needs an object named "GameFunctions" in the scene;
		// its gameName sets the subject.
		string path = Application.persistentDataPath + "/" + screenshotFilename;
		
		// The Android intent is built only outside the editor, but the analytics event below is
		// sent in both cases.
		if (!Application.isEditor){
				
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
	
			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse","file://" + path);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), socialMessage);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"),  ( (GameFunctions) GameObject.Find("GameFunctions").GetComponent(typeof(GameFunctions)) ).gameName );
			intentObject.Call<AndroidJavaObject>("setType", "image/png");
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			// The chooser makes the system list the apps that can take this intent.
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share MEEEE");
			currentActivity.Call("startActivity", chooser);
		}
		Analytics.CustomEvent("Share-PressedShareButton");
	}
}
