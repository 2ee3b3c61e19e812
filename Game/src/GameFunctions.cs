using System;
using System.Xml.Serialization;
using System.Collections;
using ChartboostSDK;
using UnityEngine.Analytics;
using UnityEngine;

/// <summary>
/// Kept alive across scene loads by Start. Rotates interstitials between Chartboost and AdMob
/// unless the remove-ads product is owned, relays rewarded-video results to a caller, and checks
/// for a newer version online.
/// </summary>
[Serializable]
public class GameFunctions : MonoBehaviour {

	public string 	bundleIdentifier 				= string.Empty; 
	public bool 	androidSameAsAbove 				= true; //if the Android ID is the same as the bundle identifier - no need to add the same ID twice
	public string 	androidID 						= string.Empty; //"com.companyname.gamename";
	public string 	iTunesID 						= string.Empty; //"11111111";
	public string 	gameName 						= string.Empty; //"Game Name";
	public string   bitlyAndroid 					= string.Empty; //"https://play.google.com/store/apps/..."
	public string   bitlyIOS 						= string.Empty; //http://itunes.apple.com/us/app/...

	public bool 	isAmasonStore 					= false; //if we want to publish to amazon
	[NonSerialized] public static string price2Hints 	= "GET IT"; //price for 2 Hint Pack - if using amazon -> GET IT - default
	[NonSerialized] public static string price5Hints 	= "GET IT"; //price for 5 Hint Pack - if using amazon -> GET IT - default -> the price is set in the Purchase Scene
	
	public string 	versionName 					= "0"; 	//update
	public bool 	versionCheckOnline 				= false; //update - check version online - if somehow your server is down - the game will work normally anyway (we timeout after 6 seconds), just will not check version this session
	public string   updateType 						= string.Empty; //forced - flexible
	
	private int adCounter;
	
	private GameObject returnGO = null; //when reward is won, this GO's ReturnFunc will be called
	private string returnFunc = string.Empty; //this will be the function called above

	public virtual void Start() {
		DontDestroyOnLoad( gameObject ); //prevents this script from being destroyed on scene loads
		// This runs before rateButtonPressed can be used, so the store link gets the bundle
		// identifier whenever androidSameAsAbove is set.
		if (androidSameAsAbove) androidID = bundleIdentifier; //if android is same as ios, copy that

		// Caches early so the first Chartboost show has a chance of an ad being ready.
		Chartboost.cacheInterstitial(CBLocation.HomeScreen);
		
		versionName = Application.version;
		// Written only on the very first run; later runs keep the original version.
		if (!PlayerPrefs.HasKey ("firstVersion")) PlayerPrefs.SetString ("firstVersion", versionName); //this will get the initial version on first run	
		
		if (versionCheckOnline) checkVersionOnline(); //update
	}
	
	public virtual void setPriceLabels() {
		GameObject g = null;
		g = GameObject.Find("Panel-Purchase/Button-2Hints/Price/Label-Price");
		if (g != null) ((UILabel) g.GetComponent(typeof(UILabel))).text = removeLineBreak(price2Hints);
		g = GameObject.Find("Panel-Purchase/Button-5Hints/Price/Label-Price");
		if (g != null) ((UILabel) g.GetComponent(typeof(UILabel))).text = removeLineBreak(price5Hints);
	}

	/// <summary>
	/// The input must not be null. An empty string returns empty, and every character other than
	/// 160 is kept as is.
	/// </summary>
	public virtual string removeLineBreak(string priceItem) {
		/*
			Localized store prices may contain u00a0 (decimal 160) characters.
			Work around is to change all u00a0 or decimal 160 characters with space
		*/
		int i = 0;
		string oldStr = priceItem;
		int code;
		
		priceItem = string.Empty;
		for (i = 0; i < oldStr.Length; i++) {
			code = (int) oldStr[i];
			if (code == 160) priceItem += " "; else priceItem += oldStr[i];
		}
		return priceItem;
	}

	public virtual void showOtherGames() {				
		Application.OpenURL("http://play.google.com/store/apps/dev?id=DEVELOPER_ID");
		Analytics.CustomEvent("MainMenu_MoreGames");
	}
	
	public virtual void rateButtonPressed() {					
		Application.OpenURL("market://details?id=" + androidID);
		Analytics.CustomEvent("MainMenu_Rate");
	}

	/* INTERSTITIAL ADS - PRIORITY = CHARTBOOST / ADMOB */

	public virtual void showAd (string location)
	{		
		// If no mark as purchased, then show ads
		if (!SIS.DBManager.isPurchased("com.dormeza.ludo3d.removeads"))
		{
				Debug.Log ("GameFunctions: Showing Ad, adCounter=" + adCounter);
				
				// adCounter cycles 0..4: 0→AdMob, 1→Chartboost, 2,3,4→AdMob, then back to 0. It
				// counts calls, not ads actually shown.
				if (adCounter == 1)
				{		
					showChartBoostAd ();
				} else
				{		
					showAdMobAd ();	
				}				
				// Increase Ad Counter
				
				adCounter++;	
				if (adCounter >= 5)
				{
					adCounter = 0;	
				}
		}
	}
				
	/// <summary>
	/// Recaches after every show or miss so the next call can find an ad. On a miss it goes
	/// straight to AdMob without checking readiness, so AdMob and Chartboost never call each other
	/// in a loop.
	/// </summary>
	public virtual void showChartBoostAd() {		
		if (Chartboost.hasInterstitial(CBLocation.HomeScreen)){
			Chartboost.showInterstitial(CBLocation.HomeScreen);
			Chartboost.cacheInterstitial(CBLocation.HomeScreen);
			
		} else {
			Chartboost.cacheInterstitial(CBLocation.HomeScreen);
			GoogleMobileAd.ShowInterstitialAd();
		}
	
	}
	
	public virtual void showAdMobAd() {	
		if (GoogleMobileAd.IsInterstitialReady)
		{	
			GoogleMobileAd.ShowInterstitialAd();				
		}
		else {			
			showChartBoostAd ();
		}
	}
	
	
	/* REWARDED ADS */
	public virtual void showRewardedVideo(Hashtable @params) { //Initial function called from the menu/scene you want it called from
		// Cleared first so a target from an earlier request is never rewarded by this one.
		returnGO = null;
		returnFunc = string.Empty;
		// Expects a GameObject under "Go" and a method name under "Func"; a value of another type
		// makes the cast throw.
		if (@params[ "Go" ] != null) returnGO = (GameObject) @params[ "Go" ]; //GameObject calling
		if (@params[ "Func" ] != null) returnFunc = (string) @params[ "Func" ]; //Function Name called
		
		//test to see if we can use this method, otherwise stop
		if (GoogleMobileAd.IsRewardedVideoReady) GoogleMobileAd.ShowRewardedVideo();
		else { //for some reason, the ad did not load - stop
			// No video means no reward, and giveVideoRewardToUser will then do nothing.
			returnGO = null; //set returnFunc->GO to null
			returnFunc = string.Empty;			
		}
	}
	
	public virtual void giveVideoRewardToUser () { //This function runs when the video is successfully played - runs the returnFunc in the given object
		// Both target and method name are required. After this the target is cleared, so one video
		// gives at most one reward.
		if (returnGO != null && returnFunc != string.Empty) returnGO.SendMessage(returnFunc); //run the function given by the caller
		returnGO = null; //set returnFunc->GO to null
		returnFunc = string.Empty;
	}

	
	/// <summary>
	/// Returns seconds in local time. Positive once the date has passed, negative while it is still
	/// ahead.
	/// </summary>
	public virtual int timeFromStartDate(int year, int month, int day, int hour, int minutes) { //calculates the time from the given date to now
		DateTime startDate = new DateTime( year, month, day, hour, minutes,0,System.DateTimeKind.Local );
		return UnityScript.Lang.UnityBuiltins.parseInt((DateTime.Now - startDate).TotalSeconds);
	}
	
	/// <summary>
	/// Mirror of timeFromStartDate: positive while the date is ahead, negative once it has passed.
	/// </summary>
	public virtual int timeToExpiredDate(int year, int month, int day, int hour, int minutes) { //calculates the time that's left from now to the given date
		DateTime startDate = new DateTime( year, month, day, hour, minutes,0,System.DateTimeKind.Local );
		return UnityScript.Lang.UnityBuiltins.parseInt((startDate - DateTime.Now).TotalSeconds);
	}
	
	/* UPDATE CODE - versionCheckOnline MUST be enabled to make the update check work */
	public virtual void checkVersionOnline() {
		string 	urlStr = "http://dormeza.example/progs/version/android/version.txt"; //the version number must be at the beginning of the text file above
		Hashtable HT;
		HT = new Hashtable();
		HT.Add("url", urlStr);
		// The result comes back through SendMessage to checkVersionOnline2 on this same object.
		HT.Add("Go", this.gameObject);
		HT.Add ("Func", "checkVersionOnline2");
		
		StartCoroutine(getWWWText(HT));
	}
	
	public virtual void checkVersionOnline2(Hashtable ht) { //actual operation
		int firstOcc;
		int secondOcc;
		
		// getWWWText sets "error" to an empty string only on success; "response" exists only then.
		if ((string) ht["error"] != string.Empty) Debug.Log("Error occurred in checkVersionOnline2: " +  ht["error"]); //can't get a version so just stop the process
		else {
			string 	 stringHTML = (string) ht["response"];
			
			/* GET VERSION DETAILS */
			firstOcc 	= stringHTML.IndexOf("|VERSION:");
			secondOcc 	= stringHTML.IndexOf("|",firstOcc + 9);
			string webVersion 	= stringHTML.Substring( firstOcc + 9, secondOcc - (firstOcc + 9) );
			
			firstOcc 	= stringHTML.IndexOf("|UPDATETYPE:");
			secondOcc 	= stringHTML.IndexOf("|",firstOcc + 12);
			string webUpdateType = stringHTML.Substring( firstOcc + 12, secondOcc - (firstOcc + 12) );
			
			firstOcc 	= stringHTML.IndexOf("|UPDATETYPEFROMVERSION:");
			secondOcc 	= stringHTML.IndexOf("|",firstOcc + 12);
			// "|UPDATETYPEFROMVERSION:" is 23 characters long, so the value starts at +23.
			string webUpdateTypeFromVersion = stringHTML.Substring( firstOcc + 23, secondOcc - (firstOcc + 23) );
						
			if (isHigherThan (webVersion, versionName)) { //update available	
				// updateType is replaced only when this build is below the from-version; otherwise
				// the inspector value stays. The panel is told about any newer version.
				if (isHigherThan (webUpdateTypeFromVersion, versionName)) updateType = webUpdateType; //check for mandatory version back from this current version
					GameObject.Find("Panel-UpdateAvailable").SendMessage("updateAvailable", updateType);
					Debug.Log ("versionName: " + versionName + " - Newest version: " + webVersion + " - UpdateType (web): " + webUpdateType + " - updateTypeFromVersion: " + webUpdateTypeFromVersion + " - UpdateType (registered):" + updateType);
			}
		}
	}

	/// <summary>
	/// The parts between dots are compared as integers in turn, up to the shorter one's last part.
	/// On a tie the longer one wins. For example "1.3" vs "1.2.5" compares 3 vs 2, giving true, and
	/// "1.10" vs "1.9" compares 10 vs 9.
	/// </summary>
	public virtual bool isHigherThan (string id1, string id2) { //comparison function
		/* 	Returns true only if:
				2.1.1 - > 2.1.0 
				2.2 - > 2.1
				2.1.1 > 2.1
			Returns false under these conditions:
				2 > 2.1
				2.1 > 2.1.0
		*/
		bool ret = false;
		
		string[] parts1 = id1.Split('.'); //compare part by part
		string[] parts2 = id2.Split('.');
		
		int id1l = parts1.Length;
		int id2l = parts2.Length;
		
		int i = 0; //skip the equal parts, but not the shorter one's last part
		while (i < id1l - 1 && i < id2l - 1 && UnityScript.Lang.UnityBuiltins.parseInt(parts1[i]) == UnityScript.Lang.UnityBuiltins.parseInt(parts2[i])) i++;
		
		int idd1 = UnityScript.Lang.UnityBuiltins.parseInt(parts1[i]); //final check for higher number only
		int idd2 = UnityScript.Lang.UnityBuiltins.parseInt(parts2[i]);
		
		if (idd1 > idd2) ret = true;
		// Equal here means every part the shorter one has is equal.
		if (idd1 == idd2 && id1l > id2l) ret = true;	
		return ret;
	}	
	
	/// <summary>
	/// Always ends by calling Func on Go, passing a Hashtable with "error"; "response" is added
	/// only on success.
	/// </summary>
	public virtual IEnumerator getWWWText(Hashtable @params) { //this function must relay GO with the completed hash table result
		string 	urlStr = (string) @params["url"];
		Hashtable HT = null;
		
		WWW www = new WWW(urlStr);
		
		float wwwAdStartTime = Time.realtimeSinceStartup; 	//store current time
		float wwwAdTimeoutSec = 6f; 						//If server unavailable, download for 6 second, then stop
		bool wwwTimeout = false;
		
		// Checked every 0.2 s, so giving up can take about 6.2 s of real time.
		while (!www.isDone) { //wait for the w.w.w to connect OR timeout
			if (!string.IsNullOrEmpty(www.error) || (Time.realtimeSinceStartup - wwwAdStartTime) > wwwAdTimeoutSec) { 
				if ((Time.realtimeSinceStartup - wwwAdStartTime) > wwwAdTimeoutSec) wwwTimeout = true; //set timeout here
				break;
			}
			
			yield return new WaitForSeconds(0.2f); //200 ms = 5 loops till 1 second
		}
		
		if (!string.IsNullOrEmpty(www.error) || wwwTimeout) { //load not complete
			if (wwwTimeout) HT = new Hashtable {{"error", "timeout"}}; //timeout
			else HT = new Hashtable {{"error", www.error}}; //actual error
		} else {
			HT = new Hashtable {{"response",www.text}, {"error",string.Empty}}; //load complete - return www as per normal
		}
		www.Dispose(); //also stops a download that timed out
		
		GameObject go = (GameObject) @params["Go"];
		go.SendMessage( (string) @params["Func"], HT); //run the function given by the caller		
	}
	
	
	
	
	/* RESET PLAYER PREFS BUT KEEP THESE: showInstructions, socialPostCount, AdCDownloadStop, mEnable_AdC, NotifyGift, boot, gamenewsshow, h, Lang */
	 
	public virtual void resetPlayerPrefs () {
		// -1 means the key was missing. A saved value of -1 or below is treated the same and is
		// not restored.
		int notifyGift = -1, boot = -1, gameNewsShow = -1, h = -1;
		int showInstructions = -1, socialPostCount = -1, AdCDownLoadStop = -1, mEnableAdC = -1;
		string lang = string.Empty;
		
		if (PlayerPrefs.HasKey("NotifyGift"))
		{
			notifyGift = PlayerPrefs.GetInt("NotifyGift");

		}
		if (PlayerPrefs.HasKey("boot"))
		{
			boot = PlayerPrefs.GetInt("boot");
		}
		if (PlayerPrefs.HasKey("gamenewsshow"))
		{
			gameNewsShow = PlayerPrefs.GetInt("gamenewsshow");
		}
		if (PlayerPrefs.HasKey("h"))
		{
			h = PlayerPrefs.GetInt("h");
		}

		if (PlayerPrefs.HasKey("showInstructions"))
		{
			showInstructions = PlayerPrefs.GetInt("showInstructions");
		}
		if (PlayerPrefs.HasKey("socialPostCount"))
		{
			socialPostCount = PlayerPrefs.GetInt("socialPostCount");
		}
		if (PlayerPrefs.HasKey("AdCDownloadStop"))
		{
			AdCDownLoadStop = PlayerPrefs.GetInt("AdCDownloadStop");
		}
		if (PlayerPrefs.HasKey("mEnable_AdC"))
		{
			mEnableAdC = PlayerPrefs.GetInt("mEnable_AdC");
		}
		
		if (PlayerPrefs.HasKey("Lang"))
		{
			lang = PlayerPrefs.GetString("Lang");
		}

		// Saving here writes the wipe to disk before the kept keys are put back.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

		if (notifyGift > -1)
		{
			PlayerPrefs.SetInt("NotifyGift", notifyGift);
		}
		if (boot > -1)
		{
			PlayerPrefs.SetInt("boot", boot);
		}
		if (gameNewsShow > -1)
		{
			PlayerPrefs.SetInt("gamenewsshow", gameNewsShow);
		}
		if (h > -1)
		{
			PlayerPrefs.SetInt("h", h);
		}

		if (showInstructions > -1)
		{
			PlayerPrefs.SetInt("showInstructions", showInstructions);
		}
		if (socialPostCount > -1)
		{
			PlayerPrefs.SetInt("socialPostCount", socialPostCount);
		}
		if (AdCDownLoadStop > -1)
		{
			PlayerPrefs.SetInt("AdCDownloadStop", AdCDownLoadStop);
		}
		if (mEnableAdC > -1)
		{
			PlayerPrefs.SetInt("mEnable_AdC", mEnableAdC);
		}
		
		// An empty Lang is not restored.
		if (lang != string.Empty)
		{
			PlayerPrefs.SetString("Lang", lang);
		}

		// A second save is needed to write the restored keys.
		PlayerPrefs.Save();
	}
}
