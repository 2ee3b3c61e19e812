/*
 * Connects to Google Play services through a plugin and handles achievements, gift requests and
 * app invites. Start counts how many achievement IDs are newer than the count saved in
 * PlayerPrefs, shows that number on a badge, then connects. OnEnable and OnDisable add and remove
 * the connection, game-request, achievement and invite handlers as a pair. Other handlers are
 * added only when loadOAuthToken, sendWish, sendGift or listAccounts runs, and OnDestroy removes
 * them. An achievement's local id is its index in achievementsIds and a gift's id is its index in
 * giftNames; the PlayerPrefs keys "NumAchievements" and "Achievement_<id>" keep state between
 * runs.
 */
using UnityEngine;

using System.Collections.Generic;

using SA.Common.Pattern;


// minimal class for PlayServices

[System.Serializable]
public class tsPlayServices : MonoBehaviour {
	/// <summary>
	/// The array position is the local achievement id used by unlockAchievementAndroid,
	/// getAchievementId and the "Achievement_&lt;id&gt;" keys, so reordering entries changes which
	/// saved state belongs to which achievement.
	/// </summary>
	public string[] achievementsIds;
	/// <summary>
	/// The array position is the gift id passed to SendGiftRequest, and giftIcons is read at the
	/// same position.
	/// </summary>
	public string[] giftNames;
	public Texture2D[] giftIcons;
	public string giftDescriptionAsk = "I need some @, please send me some";
	public string giftDescriptionSend = "Here is some @";
	/// <summary>
	/// Shown only after a successful connection when at least one achievement ID is configured, and
	/// hidden in ActionPlayerDisconnected.
	/// </summary>
	public GameObject achievementButton;

	// new achievement notification
	public GameObject newAchievementIcon;	
	/// <summary>
	/// Start writes to this label whenever newAchievementIcon is set, so both must be assigned
	/// together.
	/// </summary>
	public UILabel newAchievementLabel;

	/// <summary>
	/// Set on a successful connection and read only for logging.
	/// </summary>
	private GooglePlayerTemplate currentPlayer;

	// Use this for initialization

	public void Start(){
		// Stays 0 when "NumAchievements" has never been saved, so no badge appears on a first run;
		// with 8 IDs and a saved count of 5 it becomes 3.
		int newAchievements = 0;
		int numAchievements = 0;
		if ( PlayerPrefs.HasKey("NumAchievements") ){
			numAchievements = PlayerPrefs.GetInt("NumAchievements");
			Debug.Log("achievementsIds.Length: "+achievementsIds.Length+" - numAchievements: "+numAchievements);

			if ( achievementsIds.Length > numAchievements ) {
				newAchievements = achievementsIds.Length - numAchievements; 
				Debug.Log("newAchievements: "+newAchievements);
			}
		}
		Debug.Log("newAchievementIcon: "+newAchievementIcon+" - numAchievements: "+numAchievements);


		if ( newAchievementIcon!=null && newAchievements>0 ) {
			newAchievementIcon.SetActive(true);
			newAchievementLabel.text = "" + newAchievements;
		}
		// Connecting last means the badge is already set up before any connection result arrives.
		connect();
	}

	/// <summary>
	/// Each handler added here is removed in OnDisable, so disabling and re-enabling the object
	/// does not add it twice.
	/// </summary>
	public void OnEnable() {
		// Listen to connection events
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		GooglePlayConnection.ActionConnectionStateChanged += ActionConnectionStateChanged;

		GooglePlayManager.ActionPendingGameRequestsDetected += OnPendingGiftsDetected;
		GooglePlayManager.ActionGameRequestsAccepted  += OnGameRequestAccepted;

		GooglePlayManager.ActionAchievementUpdated += OnAchievementUpdated;
		GP_AppInvitesController.ActionAppInvitesSent += HandleActionAppInvitesSent;
		GP_AppInvitesController.ActionAppInviteRetrieved += HandleActionAppInviteRetrieved;
	}

	public void OnDisable() {
		GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		GooglePlayConnection.ActionConnectionStateChanged -= ActionConnectionStateChanged;


		GooglePlayManager.ActionPendingGameRequestsDetected -= OnPendingGiftsDetected;
		GooglePlayManager.ActionGameRequestsAccepted -= OnGameRequestAccepted;

		GooglePlayManager.ActionAchievementUpdated -= OnAchievementUpdated;
		GP_AppInvitesController.ActionAppInvitesSent -= HandleActionAppInvitesSent;
		GP_AppInvitesController.ActionAppInviteRetrieved -= HandleActionAppInviteRetrieved;
	}

	// The handlers the calls below add stay until the object is destroyed.
	public void OnDestroy() {
		GooglePlayManager.ActionOAuthTokenLoaded -= ActionOAuthTokenLoaded;
		GooglePlayManager.ActionSendGiftResultReceived -= OnGiftRequestResult;
		GooglePlayManager.ActionAvailableDeviceAccountsLoaded -= ActionAvaliableDeviceAccountsLoaded;
	}

	/// <summary>
	/// The outcome arrives through ActionConnectionResultReceived, which only runs while this
	/// component is enabled.
	/// </summary>
	public void connect()	{
		Singleton<GooglePlayConnection>.Instance.Connect();
	}

	public void ActionConnectionResultReceived(GooglePlayConnectionResult result)	{
		if (result.IsSuccess)
		{
			// The player is read from the manager singleton only once the connection has
			// succeeded.
			currentPlayer = Singleton<GooglePlayManager>.Instance.player;
			Debug.Log("Connected player, playerId: " + currentPlayer.playerId+" - name: "+currentPlayer.name);

			if ( achievementButton != null && achievementsIds.Length>0 ) achievementButton.SetActive(true);    
		}
		else {
			Debug.Log("Connection failed with code: "+result.code.ToString());
		}
	}

	public void ActionPlayerConnected() {
		Debug.Log("Play Services: Player Connected");
	}

	/// <summary>
	/// Hides the achievement button that a successful connection may have shown.
	/// </summary>
	public void ActionPlayerDisconnected()	{
		Debug.Log("Play Services: Player Disconnected");
		if (achievementButton!=null) achievementButton.SetActive(false);
	}

	public void ActionConnectionStateChanged(GPConnectionState state) {
		Debug.Log("Play Services: Player changed State to: "+state);
	}

	// Load auth token
	public void loadOAuthToken () {
		GooglePlayManager.ActionOAuthTokenLoaded -= ActionOAuthTokenLoaded; // added once however often this is called
		GooglePlayManager.ActionOAuthTokenLoaded += ActionOAuthTokenLoaded;
		Singleton<GooglePlayManager>.Instance.LoadToken ();
	}
	//auth token loaded
	public void ActionOAuthTokenLoaded(string token) {
		// Logs the token stored on the manager rather than the token parameter.
		Debug.Log("Play Services: Token Loaded - " + Singleton<GooglePlayManager>.Instance.loadedAuthToken);
	}

	// Send an ASK gift (request gifts from friends)
	public void sendWish(string giftName){
		// result returns GooglePlayGiftRequestResult
		GooglePlayManager.ActionSendGiftResultReceived -= OnGiftRequestResult;   // added once however often this is called
		GooglePlayManager.ActionSendGiftResultReceived += OnGiftRequestResult;   // returns GooglePlayGiftRequestResult
		// -1 means the name is not in giftNames, and nothing is sent.
		int giftId = giftNameToId(giftName);
		if(giftId != -1) {
			int giftIconId = 0;
			// A missing icon falls back to index 0: with 3 icons, gift id 4 uses icon 0. giftIcons
			// must therefore hold at least one entry.
			if( giftIcons.Length > giftId){
				giftIconId = giftId;
			}
			//send the ask
			string msg = giftDescriptionAsk.Replace("@", giftName);
			// A WISH request asks other players for this gift, and its result arrives through
			// OnGiftRequestResult.
			Singleton<GooglePlayManager>.Instance.SendGiftRequest(GPGameRequestType.WISH, 
				giftId, giftIcons[giftIconId], msg, giftName);
		}
		else {
			Debug.Log ("Gift named: "+giftName+"does not exist");
		}
	}
	
	// Send a GIFT gift to a friend
	public void sendGift(string giftName){
		// result returns GooglePlayGiftRequestResult
		GooglePlayManager.ActionSendGiftResultReceived -= OnGiftRequestResult;
		GooglePlayManager.ActionSendGiftResultReceived += OnGiftRequestResult;
		int giftId = giftNameToId(giftName);
		if ( giftId != -1 ) {
			int giftIconId = 0; // if icon is missing set a default.
			if( giftIcons.Length > giftId ){
				giftIconId = giftId;
			}
			//send the gift
			string msg = giftDescriptionSend.Replace("@", giftName);
			// Same call as sendWish, but with the GIFT type and the send text.
			Singleton<GooglePlayManager>.Instance.SendGiftRequest(GPGameRequestType.GIFT, 
				giftId, giftIcons[giftIconId], msg, giftName);
		} else {
			Debug.Log ("Gift named: "+giftName+"does not exist");
		}
	}

	
	//returns GooglePlayGiftRequestResult:
	public void OnGiftRequestResult(GooglePlayGiftRequestResult result) {
		Debug.Log("Play Services, Gift Send Result:  " + result.code.ToString());
	}

	/// <summary>
	/// The count equals the list length; the accept dialog opens only when there is at least one
	/// pending request.
	/// </summary>
	public void OnPendingGiftsDetected(List<GPGameRequest> requests) {
		int requestsAvailable = 0;
		foreach(GPGameRequest  r in requests) {
			Debug.Log("OnPendingGiftsDetected - id: "+ r.id + " - Sender: "+ r.sender +" - Payload: "+ r.playload +" - Type: "+r.type);
			requestsAvailable++;
		}
		Debug.Log("Play Services: There are "+requestsAvailable+" available");
		if ( requestsAvailable > 0 ) {
			//display inbox:
			Singleton<GooglePlayManager>.Instance.ShowRequestsAccepDialog();
		}
	}

	/// <summary>
	/// Accepted requests are only logged; no game state is changed here.
	/// </summary>
	public void OnGameRequestAccepted(List<GPGameRequest> gifts) {
		foreach(GPGameRequest r in gifts)
		{
			Debug.Log("OnGameRequestAccepted - payload "+ r.playload +" is accepted - Sender: " + r.sender+" - Type: "+r.type+" - id: "+r.id);
		}
	}

	public void OpenGameRequestInbox() {
		Singleton<GooglePlayManager>.Instance.ShowRequestsAccepDialog();
	}
	
	//returns int that matches the giftId
	//if it doesn't exist, reutrns -1
	public int giftNameToId(string giftName){
		// The loop does not stop at the first match, so with duplicate names the last one wins:
		// for {"a","b","a"}, "a" returns 2.
		int giftId = -1;
		for ( int i=0; i<giftNames.Length; i++ ){
			if ( giftName == giftNames[i] ){
				giftId = i;
			}
		}
		return giftId;
	}

	public void openAchievements() {
		// The seen count is saved only when the badge icon exists, so without it the badge count
		// in Start is never reset.
		if ( newAchievementIcon!=null ) {
			newAchievementIcon.SetActive(false);
			// Saving the current ID count makes Start show no badge until more IDs are added to
			// achievementsIds.
			PlayerPrefs.SetInt("NumAchievements", achievementsIds.Length);
			PlayerPrefs.Save();
		}
		Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
	}

	// only android SA specific
	public void unlockAchievementAndroid(int id)	{
		bool isAlreadyAchieved = false;
		// The key is written only by OnAchievementUpdated on success, so a locally recorded
		// achievement is never sent again; id must be a valid index into achievementsIds.
		if ( PlayerPrefs.HasKey("Achievement_"+id) ) { isAlreadyAchieved = true; }
		if ( !isAlreadyAchieved ) {
			Singleton<GooglePlayManager>.Instance.UnlockAchievementById(achievementsIds[id]);
		}
	}

	//GooglePlayResult:
	public void OnAchievementUpdated(GP_AchievementResult result) {
		// Maps the Play achievement ID back to its local index, or -1 for IDs not in
		// achievementsIds.
		int achId = getAchievementId(result.achievementId); // returns local id
		if ( achId != -1 ) {
			// The response is matched by its enum name, so only the STATUS_OK member counts as
			// success.
			if (result.Response.ToString()=="STATUS_OK") {
				// save achieved state in PlayerPrefs
				PlayerPrefs.SetInt("Achievement_"+achId,0);
				PlayerPrefs.Save();

                // The event name uses the local index, for example "AchievementDone_2".
                UnityEngine.Analytics.Analytics.CustomEvent("AchievementDone_" + achId);
			}
		}
		Debug.Log("Achievement Updated with Id: " + result.achievementId + "\n status: " + result.Response.ToString());
	}

	//returns int matching achievements Id, if it doesn't exist returns -1
	public int getAchievementId(string playAchievementId) {
		// As in giftNameToId, the last match wins when an ID appears more than once.
		int achievementId = -1;
		
		for(int i=0;i<achievementsIds.Length;i++) {
			if(achievementsIds[i] == playAchievementId){
				achievementId = i;
			}
		}
		
		return achievementId;
	}

	// for testing reset all achievements
	public void forTesting() {
		// Only the Play side is reset; the local "Achievement_<id>" keys remain, so
		// unlockAchievementAndroid still skips those achievements.
		Singleton<GooglePlayManager>.Instance.ResetAllAchievements();
	}

	public void SendAppInvite() {
		GP_AppInviteBuilder builder = new GP_AppInviteBuilder("New Game");
		builder.SetMessage("Try this out...");
		// The result of the dialog arrives through HandleActionAppInvitesSent.
		builder.SetDeepLink("http://studio.example/");
		
		// start invitation dialog
		Singleton<GP_AppInvitesController>.Instance.StartInvitationDialog(builder);
	}
	
	
	public void HandleActionAppInvitesSent (GP_SendAppInvitesResult res) {
		if(res.IsSucceeded) {
			Debug.Log("Invitation was sent to " + res.InvitationIds.Length +" people");
		} else {
			Debug.Log("App invite failed" + res.Message);
		}
	}
	 
	public void GetAppInvite() {
		// The result arrives through HandleActionAppInviteRetrieved, which OnEnable subscribes.
		Singleton<GP_AppInvitesController>.Instance.GetInvitation(true);
	}
	 
	public void HandleActionAppInviteRetrieved (GP_RetrieveAppInviteResult res) {
		if(res.IsSucceeded) {
			GP_AppInvite invite = res.AppInvite;
			Debug.Log("Invitation Retrieved");
			Debug.Log("Invitation Id: " + invite.Id);
			Debug.Log("Invitation Deep Link: " + invite.DeepLink);
			Debug.Log("Is Opened From PlayStore: " + invite.IsOpenedFromPlayStore);
		} else {
			Debug.Log("No invitation data found");
		}
	}



	// Code Examples, not needed.
	
	public void listAccounts(){
		// Removing the handler first keeps exactly one subscription, however often this runs;
		// OnDestroy removes it.
		GooglePlayManager.ActionAvailableDeviceAccountsLoaded -= ActionAvaliableDeviceAccountsLoaded;
		GooglePlayManager.ActionAvailableDeviceAccountsLoaded += ActionAvaliableDeviceAccountsLoaded;
		Singleton<GooglePlayManager>.Instance.RetrieveDeviceGoogleAccounts();
	}
	
	public void ActionAvaliableDeviceAccountsLoaded()
	{
		string msg = "Device contains following google accounts:" + "\n";
		// Reads the account list that the manager filled before raising the loaded event.
		foreach(string acc in Singleton<GooglePlayManager>.Instance.deviceGoogleAccountList) {
			msg += acc + "\n";
		}
		
		AndroidMessage.Create("Accounts Loaded", msg);
		Debug.Log(msg);
	}

	// Disconnect from Play Services
	public void disconnect()
	{
		// The connection state change is reported through ActionConnectionStateChanged while the
		// component is enabled.
		Singleton<GooglePlayConnection>.Instance.Disconnect();
	}

	// Show player name and id
	public void showPlayerDetails()
	{
		// Checks the connection state first, so player fields are read only while connected.
		if(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			string msg = "Player Id: " + Singleton<GooglePlayManager>.Instance.player.playerId + "\n";
			msg += "Name: " + Singleton<GooglePlayManager>.Instance.player.name;
			
			AndroidMessage.Create("Player details", msg);
		} else {
			AndroidMessage.Create("Player details", "NOT CONNECTED");
		}
	}
}
