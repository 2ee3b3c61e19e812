// Example of the Igor library: `dotnet run --project examples/Network -- <host> <port>`.
// It does the engine's part with the engine stand-in: builds the two objects, runs the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using Igor;
using Protocol;
using UnityEngine;

/// <summary>
/// Prints player events; it is set as ServicePlayer.Listener only after the connection is up.
/// </summary>
class PlayerListener : IServicePlayerListener
{
    public void FriendOnlineStatus(uint friend, bool online) { Console.WriteLine("Friend " + friend + (online ? " is online" : " went offline")); }
    public void PlayerMessage(uint senderPlayer, string messageName, string messageData) { Console.WriteLine("Message from " + senderPlayer + ": " + messageName + " " + messageData); }
}

/// <summary>
/// string.Join over a dictionary prints each entry as "[key, value]", which is KeyValuePair's
/// ToString.
/// </summary>
class RoomListener : IServiceRoomListener
{
    public void UpdateRoomData(uint roomId, Dictionary<string, string> data) { Console.WriteLine("Room " + roomId + " data " + string.Join(", ", data)); }
    public void UpdatePlayerData(uint roomId, uint playerId, Dictionary<string, string> data) { Console.WriteLine("Room " + roomId + " player " + playerId + " data " + string.Join(", ", data)); }
    public void PlayerJoin(uint roomId, uint playerId) { Console.WriteLine("Player " + playerId + " joined room " + roomId); }
    public void PlayerLeave(uint roomId, uint playerId) { Console.WriteLine("Player " + playerId + " left room " + roomId); }
    public void RoomMessage(uint roomId, uint playerId, string messageName, string messageData) { Console.WriteLine("Room " + roomId + " message from " + playerId + ": " + messageName + " " + messageData); }
}

static class Program
{
    static T Wait<T>(T rpc) where T : IRpc
    {
        // Runs frames until the call is Ready, within the limit of 5 passed to EngineHost.Run.
        // Check then rethrows a stored remote error such as ELoginFailed, which ends Main with
        // that exception.
        if (!EngineHost.Run(() => rpc.Ready, 5))
            throw new TimeoutException("No answer from the server");
        rpc.Check();
        return rpc;
    }

    static int Main(string[] args)
    {
        var network = new GameObject("Network");
        // The object stays inactive while NetworkDispatcher is added, so that Host and Port are
        // set before its Start connects with them.
        network.SetActive(false);
        var dispatcher = network.AddComponent<NetworkDispatcher>();
        // Two arguments are required: a missing one throws IndexOutOfRangeException, and a port
        // that is not a number throws FormatException from int.Parse.
        dispatcher.Host = args[0];
        dispatcher.Port = int.Parse(args[1]);
        network.SetActive(true);
        var serverTime = new GameObject("ServerTime").AddComponent<ServerTime>();

        // The wait ends on success or on a recorded failure. The second IsConnected test tells
        // success apart from failure or timeout; after a timeout LastException may be null, and
        // then no reason is printed.
        if (!EngineHost.Run(() => dispatcher.Connection.IsConnected() || dispatcher.Connection.LastException != null, 5) || !dispatcher.Connection.IsConnected())
        {
            Console.WriteLine("Could not connect: " + dispatcher.Connection.LastException?.Message);
            return 1;
        }
        Console.WriteLine("Connected to " + args[0] + ":" + args[1]);
        dispatcher.ServicePlayer.Listener = new PlayerListener();
        dispatcher.ServiceRoom.Listener = new RoomListener();

        var login = Wait(dispatcher.ServiceLogin.Login(new Account { Source = AccountSource.Device, Id = "example-player" }, "example-auth"));
        Console.WriteLine("Logged in: player " + login.Id + (login.IsNew ? ", new" : ", returning"));

        // SetValue has no reply. Because the Packer appends messages in call order, the server
        // receives it before the GetValue that reads the value back.
        dispatcher.ServicePlayer.SetValue("color", "blue");
        Console.WriteLine("Player value color = " + Wait(dispatcher.ServicePlayer.GetValue("color")).Value);

        // CreateRoom only yields an id; the player enters the room through the separate JoinRoom
        // call.
        uint roomId = Wait(dispatcher.ServiceRoom.CreateRoom("Example room")).RoomId;
        var join = Wait(dispatcher.ServiceRoom.JoinRoom(roomId));
        Console.WriteLine("Created room " + roomId + ", joined: " + join.IsSuccess);
        foreach (var room in Wait(dispatcher.ServiceRoom.GetRoomList()).Rooms)
            Console.WriteLine("Room " + room.RoomId + " '" + room.Name + "': " + room.PlayersCount + " players" + (room.Locked ? ", locked" : string.Empty));
        dispatcher.ServiceRoom.RoomMessage(roomId, "hello", "from the example");
        Console.WriteLine("Sent room message 'hello'");

        // The condition is never true, so all the frames run out. This gives the listeners and the
        // time sync a chance to receive before the times are printed; the result is ignored.
        EngineHost.Run(() => false, 1);
        Console.WriteLine("Server time " + serverTime.Time.ToString("0.000") + " s, shift " + serverTime.Shift.ToString("0.000") +
            " s, latency " + serverTime.Latency + " ms");
        EngineHost.Quit();
        return 0;
    }
}
