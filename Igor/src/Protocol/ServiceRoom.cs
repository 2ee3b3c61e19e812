/*
 * Client side of a room service. Each outgoing call opens a message with _BeginSend, writes a
 * function id byte and finishes with _Send. Calls that expect a reply first create an Rpc object
 * through _CreateRpc and write its _Id after the function id; the caller gets that object back,
 * and the reply completes it later. Incoming messages enter through _Recv, which reads the
 * function id and dispatches either to a reply reader that finds the pending Rpc by id or to a
 * notification reader that forwards to Listener. Function ids 1, 3, 7, 9 and 10 are one-way and
 * get no Rpc.
 */
namespace Protocol {
	public class ServiceRoom : Igor.Service, IServiceRoom {
		public IServiceRoomListener Listener { get; set; }

		/// <summary>
		/// Function 0; the reply carries a success flag and an optional reason string.
		/// </summary>
		public IRpc_JoinRoom JoinRoom(uint roomId) {
			Rpc_JoinRoom rpc = _CreateRpc<Rpc_JoinRoom>();
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)0);
			w.Write(rpc._Id);
			Igor.Write.UInt(w, roomId);
			_Send();
			return rpc;
		}

		/// <summary>
		/// Reply layout after the function id is a UInt16 request id, a status byte, then a
		/// payload. Status 0 carries the result and completes the Rpc through _Success. Status 255
		/// carries an exception message and completes it through _Fail with UnknownRemoteException.
		/// Other status bytes match no case and read nothing further. The other reply readers below
		/// follow this same layout.
		/// </summary>
		private void Recv_JoinRoom(System.IO.BinaryReader r) {
			ushort id = r.ReadUInt16();
			byte status = r.ReadByte();
			switch (status) {
				case 0:
					bool isSuccess = Igor.Read.Bool(r);
					// Optional decoding lets FailReason arrive as null.
					string failReason = Igor.Read.Optional<string>(Igor.Read.String)(r);
					_FindRpc<Rpc_JoinRoom>(id)._Success(isSuccess, failReason);
					break;
				case 255:
					string exceptionMessage = r.ReadString();
					_FindRpc<Rpc_JoinRoom>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
					break;
			}
		}

		/// <summary>
		/// One-way function 1: no Rpc is created, so the caller has no reply to wait for and no
		/// failure to observe.
		/// </summary>
		public void LeaveRoom(uint roomId) {
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)1);
			Igor.Write.UInt(w, roomId);
			_Send();
		}

		public IRpc_CreateRoom CreateRoom(string roomName) {
			Rpc_CreateRoom rpc = _CreateRpc<Rpc_CreateRoom>();
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)2);
			w.Write(rpc._Id);
			// roomName is required; a null name throws ArgumentNullException instead of being
			// encoded.
			if (roomName == null) {
				throw new System.ArgumentNullException("roomName");
			}
			Igor.Write.String(w, roomName);
			_Send();
			return rpc;
		}

		private void Recv_CreateRoom(System.IO.BinaryReader r) {
			ushort id = r.ReadUInt16();
			byte status = r.ReadByte();
			switch (status) {
				case 0:
					// On status 0 the payload is a single UInt, which becomes RoomId.
					uint roomId = Igor.Read.UInt(r);
					_FindRpc<Rpc_CreateRoom>(id)._Success(roomId);
					break;
				case 255:
					string exceptionMessage = r.ReadString();
					_FindRpc<Rpc_CreateRoom>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
					break;
			}
		}

		/// <summary>
		/// One-way function 3 sends the room id followed by the lock flag as a Bool.
		/// </summary>
		public void LockRoom(uint roomId, bool isLock) {
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)3);
			Igor.Write.UInt(w, roomId);
			Igor.Write.Bool(w, isLock);
			_Send();
		}

		/// <summary>
		/// Function 4 has no arguments, so only the function id and the Rpc id are written.
		/// </summary>
		public IRpc_GetRoomList GetRoomList() {
			Rpc_GetRoomList rpc = _CreateRpc<Rpc_GetRoomList>();
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)4);
			w.Write(rpc._Id);
			_Send();
			return rpc;
		}

		private void Recv_GetRoomList(System.IO.BinaryReader r) {
			ushort id = r.ReadUInt16();
			byte status = r.ReadByte();
			switch (status) {
				case 0:
					// Each list element is decoded by RoomInfo's own Read, reached through
					// Read.Readable.
					System.Collections.Generic.List<RoomInfo> rooms = Igor.Read.List<RoomInfo>(Igor.Read.Readable<RoomInfo>)(r);
					_FindRpc<Rpc_GetRoomList>(id)._Success(rooms);
					break;
				case 255:
					string exceptionMessage = r.ReadString();
					_FindRpc<Rpc_GetRoomList>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
					break;
			}
		}

		/// <summary>
		/// Function 5 asks for the string-to-string data of one room.
		/// </summary>
		public IRpc_GetData GetData(uint roomId) {
			Rpc_GetData rpc = _CreateRpc<Rpc_GetData>();
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)5);
			w.Write(rpc._Id);
			Igor.Write.UInt(w, roomId);
			_Send();
			return rpc;
		}

		private void Recv_GetData(System.IO.BinaryReader r) {
			ushort id = r.ReadUInt16();
			byte status = r.ReadByte();
			switch (status) {
				case 0:
					// Both keys and values are read as strings; the same Dict reader decodes the
					// UpdateRoomData notification.
					System.Collections.Generic.Dictionary<string, string> data = Igor.Read.Dict<string, string>(Igor.Read.String, Igor.Read.String)(r);
					_FindRpc<Rpc_GetData>(id)._Success(data);
					break;
				case 255:
					string exceptionMessage = r.ReadString();
					_FindRpc<Rpc_GetData>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
					break;
			}
		}

		/// <summary>
		/// Function 6 sends the room id and a key, and the key must not be null.
		/// </summary>
		public IRpc_GetValue GetValue(uint roomId, string key) {
			Rpc_GetValue rpc = _CreateRpc<Rpc_GetValue>();
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)6);
			w.Write(rpc._Id);
			Igor.Write.UInt(w, roomId);
			if (key == null) {
				throw new System.ArgumentNullException("key");
			}
			Igor.Write.String(w, key);
			_Send();
			return rpc;
		}

		private void Recv_GetValue(System.IO.BinaryReader r) {
			ushort id = r.ReadUInt16();
			byte status = r.ReadByte();
			switch (status) {
				case 0:
					// The value is optional on the wire, so a successful reply can still leave
					// Value null.
					string value = Igor.Read.Optional<string>(Igor.Read.String)(r);
					_FindRpc<Rpc_GetValue>(id)._Success(value);
					break;
				case 255:
					string exceptionMessage = r.ReadString();
					_FindRpc<Rpc_GetValue>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
					break;
			}
		}

		/// <summary>
		/// One-way function 7; unlike RoomMessage's messageData, neither key nor value may be null.
		/// </summary>
		public void SetValue(uint roomId, string key, string value) {
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)7);
			Igor.Write.UInt(w, roomId);
			if (key == null) {
				throw new System.ArgumentNullException("key");
			}
			Igor.Write.String(w, key);
			if (value == null) {
				throw new System.ArgumentNullException("value");
			}
			Igor.Write.String(w, value);
			_Send();
		}

		/// <summary>
		/// Function 8 asks for all players' data in one room.
		/// </summary>
		public IRpc_GetPlayers GetPlayers(uint roomId) {
			Rpc_GetPlayers rpc = _CreateRpc<Rpc_GetPlayers>();
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)8);
			w.Write(rpc._Id);
			Igor.Write.UInt(w, roomId);
			_Send();
			return rpc;
		}

		private void Recv_GetPlayers(System.IO.BinaryReader r) {
			ushort id = r.ReadUInt16();
			byte status = r.ReadByte();
			switch (status) {
				case 0:
					// Nested dictionary: each UInt key maps to its own string-to-string
					// dictionary, decoded with the same reader as GetData.
					System.Collections.Generic.Dictionary<uint, System.Collections.Generic.Dictionary<string, string>> players = Igor.Read.Dict<uint, System.Collections.Generic.Dictionary<string, string>>(Igor.Read.UInt, Igor.Read.Dict<string, string>(Igor.Read.String, Igor.Read.String))(r);
					_FindRpc<Rpc_GetPlayers>(id)._Success(players);
					break;
				case 255:
					string exceptionMessage = r.ReadString();
					_FindRpc<Rpc_GetPlayers>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
					break;
			}
		}

		/// <summary>
		/// One-way function 9, with the same layout as SetValue under a different function id.
		/// </summary>
		public void SetPlayerValue(uint roomId, string key, string value) {
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)9);
			Igor.Write.UInt(w, roomId);
			if (key == null) {
				throw new System.ArgumentNullException("key");
			}
			Igor.Write.String(w, key);
			if (value == null) {
				throw new System.ArgumentNullException("value");
			}
			Igor.Write.String(w, value);
			_Send();
		}

		/// <summary>
		/// One-way function 10; messageName is required, while messageData goes through Optional
		/// and may be null.
		/// </summary>
		public void RoomMessage(uint roomId, string messageName, string messageData) {
			System.IO.BinaryWriter w = _BeginSend();
			w.Write((byte)10);
			Igor.Write.UInt(w, roomId);
			if (messageName == null) {
				throw new System.ArgumentNullException("messageName");
			}
			Igor.Write.String(w, messageName);
			Igor.Write.Optional<string>(Igor.Write.String)(w, messageData);
			_Send();
		}

		/// <summary>
		/// Read-only views are returned to callers; only the concrete Rpc classes below set the
		/// results.
		/// </summary>
		public interface IRpc_JoinRoom : Igor.IRpc {
			bool IsSuccess { get; }
			string FailReason { get; }
		}

		public class Rpc_JoinRoom : Igor.Rpc, IRpc_JoinRoom {
			public bool IsSuccess { get; private set; }
			public string FailReason { get; private set; }

			/// <summary>
			/// Called from Recv_JoinRoom. Ready is set after the result fields, so code that polls
			/// Ready, such as the RpcHelper coroutines, sees both values filled in.
			/// </summary>
			public void _Success(bool isSuccess, string failReason) {
				IsSuccess = isSuccess;
				FailReason = failReason;
				Ready = true;
			}
		}

		public interface IRpc_CreateRoom : Igor.IRpc {
			uint RoomId { get; }
		}

		/// <summary>
		/// Same pattern as Rpc_JoinRoom: _Success stores the result first, then sets Ready.
		/// </summary>
		public class Rpc_CreateRoom : Igor.Rpc, IRpc_CreateRoom {
			public uint RoomId { get; private set; }

			public void _Success(uint roomId) {
				RoomId = roomId;
				Ready = true;
			}
		}

		public interface IRpc_GetRoomList : Igor.IRpc {
			System.Collections.Generic.List<RoomInfo> Rooms { get; }
		}

		public class Rpc_GetRoomList : Igor.Rpc, IRpc_GetRoomList {
			public System.Collections.Generic.List<RoomInfo> Rooms { get; private set; }

			public void _Success(System.Collections.Generic.List<RoomInfo> rooms) {
				Rooms = rooms;
				Ready = true;
			}
		}

		public interface IRpc_GetData : Igor.IRpc {
			System.Collections.Generic.Dictionary<string, string> Data { get; }
		}

		public class Rpc_GetData : Igor.Rpc, IRpc_GetData {
			public System.Collections.Generic.Dictionary<string, string> Data { get; private set; }

			public void _Success(System.Collections.Generic.Dictionary<string, string> data) {
				Data = data;
				Ready = true;
			}
		}

		public interface IRpc_GetValue : Igor.IRpc {
			string Value { get; }
		}

		public class Rpc_GetValue : Igor.Rpc, IRpc_GetValue {
			public string Value { get; private set; }

			public void _Success(string value) {
				Value = value;
				Ready = true;
			}
		}

		public interface IRpc_GetPlayers : Igor.IRpc {
			System.Collections.Generic.Dictionary<uint, System.Collections.Generic.Dictionary<string, string>> Players { get; }
		}

		public class Rpc_GetPlayers : Igor.Rpc, IRpc_GetPlayers {
			public System.Collections.Generic.Dictionary<uint, System.Collections.Generic.Dictionary<string, string>> Players { get; private set; }

			public void _Success(System.Collections.Generic.Dictionary<uint, System.Collections.Generic.Dictionary<string, string>> players) {
				Players = players;
				Ready = true;
			}
		}

		/// <summary>
		/// Notification 11 has no request id or status byte. The room id and full data dictionary
		/// are read before Listener is checked, and without a Listener the message is reported to
		/// _UnhandledRecv by name.
		/// </summary>
		private void Recv_UpdateRoomData(System.IO.BinaryReader r) {
			uint roomId = Igor.Read.UInt(r);
			System.Collections.Generic.Dictionary<string, string> data = Igor.Read.Dict<string, string>(Igor.Read.String, Igor.Read.String)(r);
			if (Listener != null) {
				Listener.UpdateRoomData(roomId, data);
			} else {
				_UnhandledRecv("UpdateRoomData");
			}
		}

		/// <summary>
		/// Notification 12 reads a room id, a player id, then that player's data dictionary.
		/// </summary>
		private void Recv_UpdatePlayerData(System.IO.BinaryReader r) {
			uint roomId = Igor.Read.UInt(r);
			uint playerId = Igor.Read.UInt(r);
			System.Collections.Generic.Dictionary<string, string> data = Igor.Read.Dict<string, string>(Igor.Read.String, Igor.Read.String)(r);
			if (Listener != null) {
				Listener.UpdatePlayerData(roomId, playerId, data);
			} else {
				_UnhandledRecv("UpdatePlayerData");
			}
		}

		/// <summary>
		/// Notifications 13 and 14 each carry only a room id and a player id.
		/// </summary>
		private void Recv_PlayerJoin(System.IO.BinaryReader r) {
			uint roomId = Igor.Read.UInt(r);
			uint playerId = Igor.Read.UInt(r);
			if (Listener != null) {
				Listener.PlayerJoin(roomId, playerId);
			} else {
				_UnhandledRecv("PlayerJoin");
			}
		}

		private void Recv_PlayerLeave(System.IO.BinaryReader r) {
			uint roomId = Igor.Read.UInt(r);
			uint playerId = Igor.Read.UInt(r);
			if (Listener != null) {
				Listener.PlayerLeave(roomId, playerId);
			} else {
				_UnhandledRecv("PlayerLeave");
			}
		}

		/// <summary>
		/// Notification 15 mirrors the outgoing RoomMessage, with a player id added after the room
		/// id; messageData may be null.
		/// </summary>
		private void Recv_RoomMessage(System.IO.BinaryReader r) {
			uint roomId = Igor.Read.UInt(r);
			uint playerId = Igor.Read.UInt(r);
			string messageName = Igor.Read.String(r);
			string messageData = Igor.Read.Optional<string>(Igor.Read.String)(r);
			if (Listener != null) {
				Listener.RoomMessage(roomId, playerId, messageName, messageData);
			} else {
				_UnhandledRecv("RoomMessage");
			}
		}

		public ServiceRoom(byte serviceId, Igor.ISender sender) : base(serviceId, sender) { }

		/// <summary>
		/// Expects the reader at the function id byte. Reply ids 0, 2, 4, 5, 6 and 8 reuse their
		/// request numbers, and 11 to 15 are notifications. The one-way ids 1, 3, 7, 9 and 10, like
		/// any unknown id, throw UnknownServiceFunctionException.
		/// </summary>
		public override void _Recv(System.IO.BinaryReader r) {
			byte funcId = r.ReadByte();
			switch (funcId) {
				case 0:
					Recv_JoinRoom(r);
					break;
				case 2:
					Recv_CreateRoom(r);
					break;
				case 4:
					Recv_GetRoomList(r);
					break;
				case 5:
					Recv_GetData(r);
					break;
				case 6:
					Recv_GetValue(r);
					break;
				case 8:
					Recv_GetPlayers(r);
					break;
				case 11:
					Recv_UpdateRoomData(r);
					break;
				case 12:
					Recv_UpdatePlayerData(r);
					break;
				case 13:
					Recv_PlayerJoin(r);
					break;
				case 14:
					Recv_PlayerLeave(r);
					break;
				case 15:
					Recv_RoomMessage(r);
					break;
				default:
					throw new Igor.UnknownServiceFunctionException(funcId);
			}
		}
	}
}
