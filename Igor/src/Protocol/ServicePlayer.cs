/*
 * Client-side stub for a player service whose calls share one wire pattern: each message starts
 * with a function byte. Request calls then write the RPC id from _CreateRpc and return the pending
 * handle. SetValue, AddFriend, DelFriend and PlayerMessage send only their arguments and expect no
 * reply. Incoming messages pass through _Recv, which switches on the function byte. Reply handlers
 * read a 16-bit RPC id and a status byte, then complete the matching RPC with decoded data or an
 * UnknownRemoteException. Function bytes 10 and 11 are server-pushed events that go to Listener
 * instead of an RPC.
 */
using System.IO;
using Igor;

namespace Protocol
{
	public class ServicePlayer : Igor.Service, IServicePlayer
	{
		public ServicePlayer(byte serviceId, Igor.ISender sender) : base(serviceId, sender)
		{
		}

		/// <summary>
		/// Receives pushed friend-status and player-message events; while it is null, those events
		/// are reported through _UnhandledRecv.
		/// </summary>
		public IServicePlayerListener Listener { get; set; }

		public class Rpc_GetData : Rpc, IRpc_GetData
		{
			public System.Collections.Generic.Dictionary<string, string> Data { get; private set; }

			/// <summary>
			/// Data is stored before Ready is set, so a caller that sees Ready finds the result
			/// already in place.
			/// </summary>
			public void _Success(System.Collections.Generic.Dictionary<string, string> data)
			{
				Data = data;
				Ready = true;
			}
		}

		public interface IRpc_GetData : Igor.IRpc
		{
			System.Collections.Generic.Dictionary<string, string> Data { get; }
		}

		public ServicePlayer.IRpc_GetData GetData()
		{
			// The RPC is created before sending so that its id can follow the function byte; the
			// reply handler finds it again with _FindRpc.
			var result = _CreateRpc<Rpc_GetData>();
			var w = _BeginSend();
			w.Write((byte) 0); // fn
			w.Write(result._Id);
			_Send();
			return result;
		}

		void Recv_GetData(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			// Status 0 is success and 255 an unknown remote error; no other status has a case, so
			// any other value completes no RPC.
			switch (r.ReadByte())
			{
				case 0:
				{
					// The payload is a dictionary whose keys and values are both decoded with
					// Read.String.
					var data = Read.Dict<string, string>(Read.String, Read.String)(r);
					_FindRpc<Rpc_GetData>(rpcId)._Success(data);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		public class Rpc_GetValue : Rpc, IRpc_GetValue
		{
			public string Value { get; private set; }

			public void _Success(string value)
			{
				Value = value;
				Ready = true;
			}
		}

		public interface IRpc_GetValue : Igor.IRpc
		{
			string Value { get; }
		}

		public ServicePlayer.IRpc_GetValue GetValue(string key)
		{
			var result = _CreateRpc<Rpc_GetValue>();
			var w = _BeginSend();
			w.Write((byte) 1); // fn
			w.Write(result._Id);
			if (key != null)
				Write.String(w, key);
			else throw new System.ArgumentNullException("key");
			_Send();
			return result;
		}

		void Recv_GetValue(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			switch (r.ReadByte())
			{
				case 0:
				{
					// The value is optional, so success can complete the RPC with a null Value.
					var value = Read.Optional(Read.String)(r);
					_FindRpc<Rpc_GetValue>(rpcId)._Success(value);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		/// <summary>
		/// One-way call: function byte 2 is followed directly by key and value with no RPC id, so
		/// no reply is tracked.
		/// </summary>
		public void SetValue(string key, string value)
		{
			var w = _BeginSend();
			w.Write((byte) 2); // fn
			if (key != null)
				Write.String(w, key);
			else throw new System.ArgumentNullException("key");
			if (value != null)
				Write.String(w, value);
			else throw new System.ArgumentNullException("value");
			_Send();
		}

		public class Rpc_FindPlayer : Rpc, IRpc_FindPlayer
		{
			public System.UInt32? Id { get; private set; }

			public void _Success(System.UInt32? id)
			{
				Id = id;
				Ready = true;
			}
		}

		public interface IRpc_FindPlayer : Igor.IRpc
		{
			System.UInt32? Id { get; }
		}

		public ServicePlayer.IRpc_FindPlayer FindPlayer(Account account)
		{
			var result = _CreateRpc<Rpc_FindPlayer>();
			var w = _BeginSend();
			w.Write((byte) 3); // fn
			w.Write(result._Id);
			if (account != null)
				Write.Writable(w, account);
			else throw new System.ArgumentNullException("account");
			_Send();
			return result;
		}

		void Recv_FindPlayer(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			switch (r.ReadByte())
			{
				case 0:
				{
					// OptionalValue yields a nullable UInt32, so Id is null when the reply carries
					// no value.
					var id = Read.OptionalValue(Read.UInt)(r);
					_FindRpc<Rpc_FindPlayer>(rpcId)._Success(id);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		public class Rpc_GetAccount : Rpc, IRpc_GetAccount
		{
			public Account Account { get; private set; }

			public void _Success(Account account)
			{
				Account = account;
				Ready = true;
			}
		}

		public interface IRpc_GetAccount : Igor.IRpc
		{
			Account Account { get; }
		}

		public ServicePlayer.IRpc_GetAccount GetAccount(System.UInt32 id)
		{
			var result = _CreateRpc<Rpc_GetAccount>();
			var w = _BeginSend();
			w.Write((byte) 4); // fn
			w.Write(result._Id);
			Write.UInt(w, id);
			_Send();
			return result;
		}

		void Recv_GetAccount(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			switch (r.ReadByte())
			{
				case 0:
				{
					// The account is optional, so success can deliver a null Account.
					var account = Read.Optional(Read.Readable<Account>)(r);
					_FindRpc<Rpc_GetAccount>(rpcId)._Success(account);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		public class Rpc_GetPlayerValue : Rpc, IRpc_GetPlayerValue
		{
			public string Value { get; private set; }

			public void _Success(string value)
			{
				Value = value;
				Ready = true;
			}
		}

		public interface IRpc_GetPlayerValue : Igor.IRpc
		{
			string Value { get; }
		}

		public ServicePlayer.IRpc_GetPlayerValue GetPlayerValue(System.UInt32 id, string key)
		{
			var result = _CreateRpc<Rpc_GetPlayerValue>();
			var w = _BeginSend();
			w.Write((byte) 5); // fn
			w.Write(result._Id);
			// Arguments follow the RPC id in the order id, then key.
			Write.UInt(w, id);
			if (key != null)
				Write.String(w, key);
			else throw new System.ArgumentNullException("key");
			_Send();
			return result;
		}

		void Recv_GetPlayerValue(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			switch (r.ReadByte())
			{
				case 0:
				{
					var value = Read.Optional(Read.String)(r);
					_FindRpc<Rpc_GetPlayerValue>(rpcId)._Success(value);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		public class Rpc_GetFriends : Rpc, IRpc_GetFriends
		{
			public System.Collections.Generic.List<System.UInt32> Friends { get; private set; }

			public void _Success(System.Collections.Generic.List<System.UInt32> friends)
			{
				Friends = friends;
				Ready = true;
			}
		}

		public interface IRpc_GetFriends : Igor.IRpc
		{
			System.Collections.Generic.List<System.UInt32> Friends { get; }
		}

		public ServicePlayer.IRpc_GetFriends GetFriends()
		{
			var result = _CreateRpc<Rpc_GetFriends>();
			var w = _BeginSend();
			w.Write((byte) 6); // fn
			w.Write(result._Id);
			_Send();
			return result;
		}

		void Recv_GetFriends(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			switch (r.ReadByte())
			{
				case 0:
				{
					// Friend ids arrive as a list of UInt32 values.
					var friends = Read.List(Read.UInt)(r);
					_FindRpc<Rpc_GetFriends>(rpcId)._Success(friends);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		/// <summary>
		/// One-way call: function byte 7 carries only the player id, with no RPC id and no reply.
		/// </summary>
		public void AddFriend(System.UInt32 id)
		{
			var w = _BeginSend();
			w.Write((byte) 7); // fn
			Write.UInt(w, id);
			_Send();
		}

		/// <summary>
		/// One-way call: function byte 8 carries only the player id, with no RPC id and no reply.
		/// </summary>
		public void DelFriend(System.UInt32 id)
		{
			var w = _BeginSend();
			w.Write((byte) 8); // fn
			Write.UInt(w, id);
			_Send();
		}

		/// <summary>
		/// players and messageName must not be null; messageData may be null because it is written
		/// as an optional value.
		/// </summary>
		public void PlayerMessage(System.Collections.Generic.List<System.UInt32> players, string messageName, string messageData)
		{
			var w = _BeginSend();
			w.Write((byte) 9); // fn
			if (players != null)
				Write.List(Write.UInt)(w, players);
			else throw new System.ArgumentNullException("players");
			if (messageName != null)
				Write.String(w, messageName);
			else throw new System.ArgumentNullException("messageName");
			Write.Optional(Write.String)(w, messageData);
			_Send();
		}

		/// <summary>
		/// Pushed event for function 10. Both fields are read before Listener is checked, so the
		/// stream moves past the message even when no listener handles it.
		/// </summary>
		void Recv_FriendOnlineStatus(BinaryReader r)
		{
			var friend = Read.UInt(r);
			var online = Read.Bool(r);

			if (Listener != null)
				Listener.FriendOnlineStatus(friend, online);
			else
				_UnhandledRecv("FriendOnlineStatus");
		}

		/// <summary>
		/// Pushed event for function 11. The optional messageData reaches the listener as null when
		/// absent.
		/// </summary>
		void Recv_PlayerMessage(BinaryReader r)
		{
			var senderPlayer = Read.UInt(r);
			var messageName = Read.String(r);
			var messageData = Read.Optional(Read.String)(r);

			if (Listener != null)
				Listener.PlayerMessage(senderPlayer, messageName, messageData);
			else
				_UnhandledRecv("PlayerMessage");
		}

		/// <summary>
		/// Function bytes 2, 7, 8 and 9 are one-way requests with no reply, so they have no case
		/// here. Any byte without a case, for example 9, throws UnknownServiceFunctionException.
		/// </summary>
		public override void _Recv(System.IO.BinaryReader r)
		{
			var fn = r.ReadByte();
			switch (fn)
			{
				case 0:
					Recv_GetData(r); break;
				case 1:
					Recv_GetValue(r); break;
				case 3:
					Recv_FindPlayer(r); break;
				case 4:
					Recv_GetAccount(r); break;
				case 5:
					Recv_GetPlayerValue(r); break;
				case 6:
					Recv_GetFriends(r); break;
				case 10:
					Recv_FriendOnlineStatus(r); break;
				case 11:
					Recv_PlayerMessage(r); break;
				default: throw new UnknownServiceFunctionException(fn);
			}
		}
	}
}
