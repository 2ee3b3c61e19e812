/*
 * Declares the Protocol types the services exchange: the account source sent as a byte, the login
 * error as a remote exception that reads and writes its own fields, and one interface per service.
 * Each service interface has a listener interface whose methods the client implements; the example
 * program prints their calls.
 */
using System.Collections.Generic;
using System.IO;

namespace Protocol
{
	/// <summary>
	/// The byte base type suits Read.ByteEnum and Write.ByteEnum, and member order fixes the wire
	/// values: Device is 0 and GooglePlay is 1.
	/// </summary>
	public enum AccountSource : byte
	{
		Device,
		GooglePlay
	}

	/// <summary>
	/// Remote error of Login: the account is known and the auth given is not its auth.
	/// </summary>
	public class ELoginFailed : Igor.RemoteException, Igor.IReadable, Igor.IWritable
	{
		/// <summary>
		/// Reason is the only field on the wire, and Read and Write handle it in the same position.
		/// </summary>
		public string Reason { get; set; }

		public override string Message
		{
			// The text is built from Reason each time, so a null Reason gives just the prefix.
			get { return "Login failed: " + Reason; }
		}

		public void Read(BinaryReader r)
		{
			Reason = Igor.Read.String(r);
		}

		public void Write(BinaryWriter w)
		{
			// A null Reason makes this throw ArgumentNullException from BinaryWriter.
			Igor.Write.String(w, Reason);
		}
	}

	public interface IServiceLogin
	{
		IServiceLoginListener Listener { get; set; }
		/// <summary>
		/// The returned call is filled in later: its result is read only once Ready is true and
		/// Check has passed, which is what Wait in the network example does.
		/// </summary>
		ServiceLogin.IRpc_Login Login(Account account, string auth);
	}

	public interface IServiceLoginListener
	{
	}

	public interface IServicePlayer
	{
		IServicePlayerListener Listener { get; set; }
		ServicePlayer.IRpc_GetData GetData();
		ServicePlayer.IRpc_GetValue GetValue(string key);
		/// <summary>
		/// Methods that return void get no reply, so a caller that needs the stored value reads it
		/// back with GetValue.
		/// </summary>
		void SetValue(string key, string value);
		ServicePlayer.IRpc_FindPlayer FindPlayer(Account account);
		ServicePlayer.IRpc_GetAccount GetAccount(uint id);
		ServicePlayer.IRpc_GetPlayerValue GetPlayerValue(uint id, string key);
		ServicePlayer.IRpc_GetFriends GetFriends();
		void AddFriend(uint id);
		void DelFriend(uint id);
		/// <summary>
		/// One message can go to several players at once, listed by id.
		/// </summary>
		void PlayerMessage(List<uint> players, string messageName, string messageData);
	}

	public interface IServicePlayerListener
	{
		void FriendOnlineStatus(uint friend, bool online);
		void PlayerMessage(uint senderPlayer, string messageName, string messageData);
	}

	public interface IServiceRoom
	{
		IServiceRoomListener Listener { get; set; }
		ServiceRoom.IRpc_JoinRoom JoinRoom(uint roomId);
		void LeaveRoom(uint roomId);
		ServiceRoom.IRpc_CreateRoom CreateRoom(string roomName);
		void LockRoom(uint roomId, bool isLock);
		ServiceRoom.IRpc_GetRoomList GetRoomList();
		ServiceRoom.IRpc_GetData GetData(uint roomId);
		ServiceRoom.IRpc_GetValue GetValue(uint roomId, string key);
		void SetValue(uint roomId, string key, string value);
		ServiceRoom.IRpc_GetPlayers GetPlayers(uint roomId);
		void SetPlayerValue(uint roomId, string key, string value);
		void RoomMessage(uint roomId, string messageName, string messageData);
	}

	public interface IServiceRoomListener
	{
		/// <summary>
		/// The room data arrives as a dictionary, which is decoded by Read.Dict.
		/// </summary>
		void UpdateRoomData(uint roomId, Dictionary<string, string> data);
		void UpdatePlayerData(uint roomId, uint playerId, Dictionary<string, string> data);
		void PlayerJoin(uint roomId, uint playerId);
		void PlayerLeave(uint roomId, uint playerId);
		void RoomMessage(uint roomId, uint playerId, string messageName, string messageData);
	}

	public interface IServiceTime
	{
		IServiceTimeListener Listener { get; set; }
		ServiceTime.IRpc_Sync Sync();
	}

	public interface IServiceTimeListener
	{
		/// <summary>
		/// The value is a long, which is read with Read.Long.
		/// </summary>
		void SetOrigin(long currentServerTime);
	}
}
