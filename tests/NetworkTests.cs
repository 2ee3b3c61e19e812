/*
 * Runs a real GameServer on a local port and talks to it through NetworkDispatcher clients, raw
 * connections, and the RPC services for login, players, rooms and time. Each RPC call returns an
 * object that becomes Ready once the engine has run enough frames. Wait and Settle run the engine
 * for up to five seconds and fail the test on timeout. Check rethrows any error the server sent
 * back. Server pushes reach a Listener, which records each one as a line of text so a test can
 * wait for an exact event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Igor;
using Protocol;
using UnityEngine;
using Xunit;

public class NetworkTests : EngineTest
{
    /// <summary>
    /// Each test gets its own server, and clients use server.Port rather than a fixed number.
    /// </summary>
    readonly GameServer server = new GameServer(0);

    /// <summary>
    /// The engine is reset first, so client objects are torn down before the server they talk to is
    /// disposed.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        server.Dispose();
    }

    class Listener : IServicePlayerListener, IServiceRoomListener
    {
        public readonly List<string> Heard = new List<string>();
        public void FriendOnlineStatus(uint friend, bool online) { Heard.Add("online " + friend + " " + online); }
        public void PlayerMessage(uint sender, string name, string data) { Heard.Add("message " + sender + " " + name + " " + data); }
        /// <summary>
        /// Joining a dictionary prints each entry as [key, value], which is the form the room tests
        /// wait for.
        /// </summary>
        public void UpdateRoomData(uint roomId, Dictionary<string, string> data) { Heard.Add("room data " + roomId + " " + string.Join(",", data)); }
        public void UpdatePlayerData(uint roomId, uint playerId, Dictionary<string, string> data) { Heard.Add("player data " + roomId + " " + playerId + " " + string.Join(",", data)); }
        public void PlayerJoin(uint roomId, uint playerId) { Heard.Add("join " + roomId + " " + playerId); }
        public void PlayerLeave(uint roomId, uint playerId) { Heard.Add("leave " + roomId + " " + playerId); }
        public void RoomMessage(uint roomId, uint playerId, string name, string data) { Heard.Add("room message " + roomId + " " + playerId + " " + name + " " + data); }
    }

    /// <summary>
    /// A client as the program joins it: a NetworkDispatcher on an object, set from the inspector.
    /// Each later client is made a singleton of its own, so that several can talk at once.
    /// </summary>
    NetworkDispatcher Client(Listener listener = null)
    {
        Singleton<INetworkDispatcher>.Mock(null);
        var go = new GameObject("Network");
        // The object stays inactive while Host and Port are set, so the dispatcher is only enabled
        // once both point at the test server.
        go.SetActive(false);
        var client = go.AddComponent<NetworkDispatcher>();
        client.Host = "localhost";
        client.Port = server.Port;
        go.SetActive(true);
        // Fails unless the connection is up within five seconds of running the engine.
        Assert.True(EngineHost.Run(() => client.Connection.IsConnected(), 5));
        client.ServicePlayer.Listener = listener;
        client.ServiceRoom.Listener = listener;
        return client;
    }

    /// <summary>
    /// Check rethrows a remote error, so any rpc returned here holds a usable result.
    /// </summary>
    static T Wait<T>(T rpc) where T : IRpc
    {
        Assert.True(EngineHost.Run(() => rpc.Ready, 5));
        rpc.Check();
        return rpc;
    }

    static void Settle(Func<bool> until)
    {
        Assert.True(EngineHost.Run(until, 5));
    }

    static uint Login(NetworkDispatcher client, string account)
    {
        // Device accounts use "auth-" plus the name as credentials, and the player id from the
        // reply is returned.
        return Wait(client.ServiceLogin.Login(new Account { Source = AccountSource.Device, Id = account }, "auth-" + account)).Id;
    }

    static int FreePort()
    {
        // Binding to port 0 and stopping at once gives a port that was just free, so a connect to
        // it is expected to be refused.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void ConnectionsConnectExchangeBytesAndReportRefusal()
    {
        // Both connection kinds must pass the same checks, including a second Connect after
        // Disconnect.
        foreach (IConnection connection in new IConnection[] { new BlockingConnection(), new NonBlockingConnection() })
        {
            var states = new List<ConnectionState>();
            connection.OnStateChanged = c => states.Add(c.State);
            connection.Connect("localhost", server.Port);
            var packer = new Packer();
            // This is a time-service request packed by hand. GetBuffer returns the whole backing
            // array, so Position limits the send to the bytes actually written.
            packer.BeginPack().Write(new byte[] { NetworkDispatcher.TimeServiceId, 1, 5, 0 });
            packer.EndPack();
            var packed = packer.Flush();
            connection.Send(packed.GetBuffer(), (int)packed.Position);
            var parser = new Parser();
            var deadline = DateTime.Now.AddSeconds(5);
            var messages = new List<BinaryReader>();
            // Recv may return null or only part of a message, so chunks are fed to the Parser
            // until two messages arrive or five seconds pass.
            while (messages.Count < 2 && DateTime.Now < deadline)
            {
                byte[] data = connection.Recv();
                if (data != null) Assert.True(parser.Parse(data, data.Length));
                messages.AddRange(parser.Flush());
            }
            // The server first sends a two-byte time-service message. Its reply then repeats the
            // four request bytes with one more 0.
            Assert.Equal(new[] { NetworkDispatcher.TimeServiceId, (byte)0 }, messages[0].ReadBytes(2));
            Assert.Equal(new[] { NetworkDispatcher.TimeServiceId, (byte)1, (byte)5, (byte)0, (byte)0 }, messages[1].ReadBytes(5));
            // By this point the state callback must have fired exactly twice, Connecting then
            // Connected.
            Assert.Equal(new[] { ConnectionState.Connecting, ConnectionState.Connected }, states);
            Assert.True(connection.Info.Send > 0);
            connection.Disconnect();
            Assert.Equal(ConnectionState.Disconnected, connection.State);
            Assert.Null(connection.LastException);

            // The refusal shows up while Recv is polled, ending in Disconnected with the exception
            // kept in LastException.
            connection.Connect("localhost", FreePort());
            deadline = DateTime.Now.AddSeconds(5);
            while (connection.State != ConnectionState.Disconnected && DateTime.Now < deadline)
                connection.Recv();
            Assert.Equal(ConnectionState.Disconnected, connection.State);
            Assert.NotNull(connection.LastException);
        }
    }

    [Fact]
    public void LoginGivesNewThenReturningAndFailsOnWrongAuth()
    {
        var client = Client();
        var account = new Account { Source = AccountSource.GooglePlay, Id = "g-17" };
        // The first login creates the player. A second login with the same account returns the
        // same id without IsNew.
        var first = Wait(client.ServiceLogin.Login(account, "secret"));
        Assert.True(first.IsNew);
        var again = Wait(client.ServiceLogin.Login(account, "secret"));
        Assert.False(again.IsNew);
        Assert.Equal(first.Id, again.Id);

        // A wrong auth string still completes the rpc, but Check throws ELoginFailed with the
        // account id in its message.
        var wrong = client.ServiceLogin.Login(account, "guess");
        Settle(() => wrong.Ready);
        var e = Assert.Throws<ELoginFailed>(() => wrong.Check());
        Assert.Contains("g-17", e.Message);

        // A fresh client that never logged in gets the server's "Not logged in" error as an
        // UnknownRemoteException.
        var anonymous = Client().ServicePlayer.GetData();
        Settle(() => anonymous.Ready);
        Assert.Equal("Not logged in", Assert.Throws<UnknownRemoteException>(() => anonymous.Check()).Message);
    }

    [Fact]
    public void PlayersKeepValuesFindEachOtherAndHearPushes()
    {
        var a = Client();
        uint aId = Login(a, "alice");
        var heard = new Listener();
        var b = Client(heard);
        uint bId = Login(b, "bob");

        // SetValue is not waited for, yet the following GetValue already reads 7.
        a.ServicePlayer.SetValue("level", "7");
        Assert.Equal("7", Wait(a.ServicePlayer.GetValue("level")).Value);
        // Unknown keys, accounts and ids give null results rather than errors.
        Assert.Null(Wait(a.ServicePlayer.GetValue("missing")).Value);
        Assert.Equal("7", Wait(a.ServicePlayer.GetData()).Data["level"]);
        Assert.Equal(aId, Wait(b.ServicePlayer.FindPlayer(new Account { Source = AccountSource.Device, Id = "alice" })).Id);
        Assert.Null(Wait(b.ServicePlayer.FindPlayer(new Account { Source = AccountSource.Device, Id = "nobody" })).Id);
        Assert.Equal("alice", Wait(b.ServicePlayer.GetAccount(aId)).Account.Id);
        Assert.Null(Wait(b.ServicePlayer.GetAccount(99)).Account);
        Assert.Equal("7", Wait(b.ServicePlayer.GetPlayerValue(aId, "level")).Value);

        b.ServicePlayer.AddFriend(aId);
        Assert.Equal(new List<uint> { aId }, Wait(b.ServicePlayer.GetFriends()).Friends);
        // A null data string reaches the listener as empty, hence the trailing space in the
        // expected line.
        a.ServicePlayer.PlayerMessage(new List<uint> { bId }, "invite", null);
        Settle(() => heard.Heard.Contains("message " + aId + " invite "));
        // Dropping alice's connection pushes an offline status to bob, who has her as a friend.
        a.Connection.Disconnect();
        Settle(() => heard.Heard.Contains("online " + aId + " False"));
        b.ServicePlayer.DelFriend(aId);
        Assert.Empty(Wait(b.ServicePlayer.GetFriends()).Friends);
    }

    [Fact]
    public void RoomsHoldPlayersAndDataAndPushChangesToOthers()
    {
        var heard = new Listener();
        var a = Client(heard);
        uint aId = Login(a, "anna");
        var b = Client();
        uint bId = Login(b, "ben");
        var rooms = a.ServiceRoom;

        // Creating a room only returns its id, and the creator must still join. Anna's listener
        // then hears ben's join.
        uint roomId = Wait(rooms.CreateRoom("Table")).RoomId;
        Assert.True(Wait(rooms.JoinRoom(roomId)).IsSuccess);
        Assert.True(Wait(b.ServiceRoom.JoinRoom(roomId)).IsSuccess);
        Settle(() => heard.Heard.Contains("join " + roomId + " " + bId));

        b.ServiceRoom.SetValue(roomId, "board", "premium");
        // Ben's change is pushed to anna's listener as room data.
        Settle(() => heard.Heard.Contains("room data " + roomId + " [board, premium]"));
        Assert.Equal("premium", Wait(rooms.GetValue(roomId, "board")).Value);
        Assert.Equal("premium", Wait(rooms.GetData(roomId)).Data["board"]);
        b.ServiceRoom.SetPlayerValue(roomId, "color", "red");
        Settle(() => heard.Heard.Contains("player data " + roomId + " " + bId + " [color, red]"));
        Assert.Equal("red", Wait(rooms.GetPlayers(roomId)).Players[bId]["color"]);
        b.ServiceRoom.RoomMessage(roomId, "dice", "6");
        Settle(() => heard.Heard.Contains("room message " + roomId + " " + bId + " dice 6"));

        // The room list counts both joined players.
        var info = Wait(rooms.GetRoomList()).Rooms.Find(r => r.RoomId == roomId);
        Assert.Equal("Table", info.Name);
        Assert.Equal(2, info.PlayersCount);
        // After locking, a player who leaves cannot get back in. A failed join reports its reason
        // in FailReason, whereas GetData on a missing room throws instead.
        rooms.LockRoom(roomId, true);
        b.ServiceRoom.LeaveRoom(roomId);
        Settle(() => heard.Heard.Contains("leave " + roomId + " " + bId));
        var locked = Wait(b.ServiceRoom.JoinRoom(roomId));
        Assert.False(locked.IsSuccess);
        Assert.Contains("locked", locked.FailReason);
        Assert.Contains("does not exist", Wait(b.ServiceRoom.JoinRoom(404)).FailReason);
        var missing = rooms.GetData(404);
        Settle(() => missing.Ready);
        Assert.Throws<UnknownRemoteException>(() => missing.Check());
    }

    [Fact]
    public void ServerTimeFollowsTheServerClockAfterASyncRound()
    {
        Client();
        var time = new GameObject("ServerTime").AddComponent<ServerTime>();
        // A latency above zero marks the first completed sync round.
        Settle(() => time.Latency > 0);
        long serverNow = server.Now;
        Assert.InRange(time.TimeMillis, serverNow - 250, serverNow + 250);
        // The reply is stamped about a frame after the request and read two frames later, so the
        // midpoint estimate runs behind by about a sixth of the round trip, not the half more
        // that taking latency off again would add.
        Assert.InRange(serverNow - time.TimeMillis, -time.Latency / 3, time.Latency / 3);
        // Time is the same clock in seconds, allowed one second either way.
        Assert.InRange(time.Time, serverNow * ServerTime.Millis2Sec - 1, serverNow * ServerTime.Millis2Sec + 1);
        // TimeTill and TimeSince take server times in milliseconds and give seconds: 5000 ms ahead
        // is about 5, and 2000 ms back is about 2.
        Assert.InRange(time.TimeTill(serverNow + 5000), 4.5f, 5.5f);
        Assert.InRange(time.TimeSince(serverNow - 2000), 1.5f, 2.5f);
        // Shift is ShiftMillis converted to seconds, equal to three decimals.
        Assert.Equal(time.ShiftMillis * ServerTime.Millis2Sec, time.Shift, 3);
    }

    [Fact]
    public void RpcHelperCoroutinesReportSuccessAndFailure()
    {
        var client = Client();
        // A plain MonoBehaviour serves only to run the helper coroutines.
        var runner = new GameObject("Runner").AddComponent<MonoBehaviour>();
        var results = new List<string>();
        // Before login both calls fail. OnFail gets the error, and OnRespond takes its second
        // callback.
        runner.StartCoroutine(client.ServicePlayer.GetData().OnFail(e => results.Add("fail " + e.Message)));
        runner.StartCoroutine(client.ServicePlayer.GetFriends().OnRespond(() => results.Add("respond"), e => results.Add("respond fail")));
        Settle(() => results.Count == 2);
        Assert.Contains("fail Not logged in", results);
        Assert.Contains("respond fail", results);

        Login(client, "carol");
        var value = client.ServicePlayer.GetValue("none");
        // After login a missing value succeeds with null. Track is given no callbacks and only
        // runs until the call is Ready.
        runner.StartCoroutine(value.OnSuccess(rpc => results.Add("success " + (rpc.Value ?? "null"))));
        runner.StartCoroutine(client.ServicePlayer.GetFriends().OnSuccess(() => results.Add("success")));
        var tracked = client.ServicePlayer.GetData();
        runner.StartCoroutine(tracked.Track());
        Settle(() => results.Count == 4 && tracked.Ready);
        Assert.Contains("success null", results);
        Assert.Contains("success", results);
    }
}
