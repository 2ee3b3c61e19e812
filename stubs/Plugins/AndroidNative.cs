// Device and sign-in stand-ins for the Android native plug-in: package info, Play Games
// connection, achievements, gifts and app invites. Each call answers on the next frame with a
// result made from the call. The friend that gifts and invites go to is this same device, so what
// is sent comes back as pending requests and as the invitation retrieved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = (T)go.AddComponent(typeof(T));
                }
                return instance;
            }
        }
    }
}

public class PackageAppInfo
{
    public string versionName;
    public string versionCode;
    public string packageName;
    public long lastUpdateTime;
    public string sharedUserId = string.Empty;
    public string sharedUserLabel = string.Empty;
}

public class AndroidAppInfoLoader : SA.Common.Pattern.Singleton<AndroidAppInfoLoader>
{
    public static event Action<PackageAppInfo> ActionPacakgeInfoLoaded;

    public void LoadPackageInfo()
    {
        var info = new PackageAppInfo
        {
            versionName = Application.version,
            versionCode = Application.version.Replace(".", string.Empty),
            packageName = Application.identifier,
            lastUpdateTime = new DateTimeOffset(File.GetLastWriteTimeUtc(typeof(AndroidAppInfoLoader).Assembly.Location)).ToUnixTimeMilliseconds(),
        };
        Device.Later(() => Device.Raise(ActionPacakgeInfoLoaded, info));
    }
}

public class AndroidMessage
{
    public static AndroidMessage Create(string title, string message)
    {
        // Writes the title and message to the console, whereas the plug-in shows a native Android
        // dialog.
        Console.WriteLine("AndroidMessage: " + title + ": " + message);
        return new AndroidMessage();
    }
}

public enum GPConnectionState { STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED }

public enum GP_GamesStatusCodes { STATUS_OK, STATUS_CLIENT_RECONNECT_REQUIRED }

public enum GPGameRequestType { GIFT = 1, WISH = 2 }

public class GooglePlayConnectionResult
{
    public bool IsSuccess;
    public string code;
}

public class GooglePlayerTemplate
{
    public string playerId;
    public string name;
}

public class GPGameRequest
{
    public string id;
    public string sender;
    public string playload;
    public GPGameRequestType type;
}

public class GooglePlayGiftRequestResult
{
    public string code;
}

public class GP_AchievementResult
{
    public string achievementId;
    public GP_GamesStatusCodes Response;
}

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;
    public static event Action<GPConnectionState> ActionConnectionStateChanged;

    public static GPConnectionState State { get; private set; }

    public void Connect()
    {
        if (State != GPConnectionState.STATE_DISCONNECTED) return;
        SetState(GPConnectionState.STATE_CONNECTING);
        Device.Later(() =>
        {
            SetState(GPConnectionState.STATE_CONNECTED);
            Device.Raise(ActionConnectionResultReceived, new GooglePlayConnectionResult { IsSuccess = true, code = "SUCCESS" });
            GooglePlayManager.Instance.DeliverPendingRequests();
        });
    }

    public void Disconnect()
    {
        SetState(GPConnectionState.STATE_DISCONNECTED);
    }

    void OnDestroy()
    {
        State = GPConnectionState.STATE_DISCONNECTED;
    }

    static void SetState(GPConnectionState state)
    {
        State = state;
        Device.Raise(ActionConnectionStateChanged, state);
    }
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
    public static event Action<List<GPGameRequest>> ActionPendingGameRequestsDetected;
    public static event Action<List<GPGameRequest>> ActionGameRequestsAccepted;
    public static event Action<GP_AchievementResult> ActionAchievementUpdated;
    public static event Action<string> ActionOAuthTokenLoaded;
    public static event Action<GooglePlayGiftRequestResult> ActionSendGiftResultReceived;
    public static event Action ActionAvailableDeviceAccountsLoaded;

    readonly List<GPGameRequest> inbox = new List<GPGameRequest>();

    public GooglePlayerTemplate player { get; } = new GooglePlayerTemplate
    {
        name = Environment.UserName,
        playerId = "p" + Device.StableHash(Environment.UserName),
    };

    public string loadedAuthToken { get; private set; } = string.Empty;

    public List<string> deviceGoogleAccountList { get; } = new List<string>();

    static bool Connected
    {
        get { return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED; }
    }

    public void LoadToken()
    {
        // A random GUID in Base64 stands in for the OAuth token that the plug-in fetches from
        // Google.
        loadedAuthToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        Device.Later(() => Device.Raise(ActionOAuthTokenLoaded, loadedAuthToken));
    }

    public void SendGiftRequest(GPGameRequestType type, int giftId, Texture2D icon, string message, string payload)
    {
        // The icon argument is ignored.
        Debug.Log("GooglePlayManager: " + type + " request " + giftId + ": '" + message + "'");
        if (Connected)
            inbox.Add(new GPGameRequest { id = "request-" + (inbox.Count + 1), sender = player.playerId, playload = payload, type = type });
        var result = new GooglePlayGiftRequestResult { code = Connected ? "RESULT_SUCCEEDED" : "RESULT_FAILED" };
        Device.Later(() => Device.Raise(ActionSendGiftResultReceived, result));
    }

    internal void DeliverPendingRequests()
    {
        if (inbox.Count > 0) Device.Raise(ActionPendingGameRequestsDetected, inbox.ToList());
    }

    public void ShowRequestsAccepDialog()
    {
        Debug.Log("GooglePlayManager: requests inbox with " + inbox.Count + " requests");
        var accepted = inbox.ToList();
        inbox.Clear();
        Device.Later(() => Device.Raise(ActionGameRequestsAccepted, accepted));
    }

    public void ShowAchievementsUI()
    {
        // Only logs, whereas the plug-in opens the Play Games achievements screen here.
        Debug.Log("GooglePlayManager: achievements screen");
    }

    public void UnlockAchievementById(string achievementId)
    {
        var result = new GP_AchievementResult
        {
            achievementId = achievementId,
            Response = Connected ? GP_GamesStatusCodes.STATUS_OK : GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED,
        };
        Device.Later(() => Device.Raise(ActionAchievementUpdated, result));
    }

    public void ResetAllAchievements()
    {
        // Only logs, whereas the plug-in resets the player's achievements.
        Debug.Log("GooglePlayManager: achievements reset");
    }

    public void RetrieveDeviceGoogleAccounts()
    {
        // Fills the list with one made-up account built from the OS user name instead of the
        // device's Google accounts.
        deviceGoogleAccountList.Clear();
        deviceGoogleAccountList.Add(Environment.UserName + "@device");
        Device.Later(() => Device.Raise(ActionAvailableDeviceAccountsLoaded));
    }
}

public class GP_AppInviteBuilder
{
    public readonly string Title;
    public string Message;
    public string DeepLink;

    public GP_AppInviteBuilder(string title)
    {
        Title = title;
    }

    public void SetMessage(string message)
    {
        Message = message;
    }

    public void SetDeepLink(string deepLink)
    {
        DeepLink = deepLink;
    }
}

public class GP_AppInvite
{
    public string Id;
    public string DeepLink;
    public bool IsOpenedFromPlayStore;
}

public class GP_SendAppInvitesResult
{
    public bool IsSucceeded;
    public string[] InvitationIds;
    public string Message;
}

public class GP_RetrieveAppInviteResult
{
    public bool IsSucceeded;
    public GP_AppInvite AppInvite;
}

public class GP_AppInvitesController : SA.Common.Pattern.Singleton<GP_AppInvitesController>
{
    public static event Action<GP_SendAppInvitesResult> ActionAppInvitesSent;
    public static event Action<GP_RetrieveAppInviteResult> ActionAppInviteRetrieved;

    GP_AppInvite sent;

    public void StartInvitationDialog(GP_AppInviteBuilder builder)
    {
        Debug.Log("GP_AppInvitesController: invite '" + builder.Title + "': " + builder.Message);
        sent = new GP_AppInvite { Id = "invite-" + Device.StableHash(builder.Title + builder.Message), DeepLink = builder.DeepLink };
        var result = new GP_SendAppInvitesResult { IsSucceeded = true, InvitationIds = new[] { sent.Id }, Message = builder.Message };
        Device.Later(() => Device.Raise(ActionAppInvitesSent, result));
    }

    public void GetInvitation(bool autoLaunchDeepLink)
    {
        // The autoLaunchDeepLink argument is ignored, so no deep link is ever opened.
        var result = new GP_RetrieveAppInviteResult { IsSucceeded = sent != null, AppInvite = sent };
        Device.Later(() => Device.Raise(ActionAppInviteRetrieved, result));
    }
}
