// Stand-in for the game's server: it speaks the client's framing and service ids on 127.0.0.1 and
// answers the four services from state kept in memory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Igor;
using Protocol;

public class GameServer : IDisposable
{
    class Player
    {
        public uint Id;
        public Account Account;
        public string Auth;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public List<uint> Friends = new List<uint>();
    }

    class Room
    {
        public uint Id;
        public string Name;
        public bool Locked;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public Dictionary<uint, Dictionary<string, string>> Members = new Dictionary<uint, Dictionary<string, string>>();
    }

    class Session
    {
        public TcpClient Client;
        public Packer Packer = new Packer();
        public Parser Parser = new Parser();
        public Player Player;
    }

    static readonly byte[] PlayerRpcs = { 0, 1, 3, 4, 5, 6 };
    static readonly byte[] RoomRpcs = { 0, 2, 4, 5, 6, 8 };

    readonly TcpListener listener;
    readonly object sync = new object();
    readonly List<Session> sessions = new List<Session>();
    readonly List<Player> players = new List<Player>();
    readonly List<Room> rooms = new List<Room>();
    readonly Stopwatch clock = Stopwatch.StartNew();

    public GameServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port { get; }

    /// <summary>
    /// The server clock: milliseconds since the server started.
    /// </summary>
    public long Now
    {
        get { return clock.ElapsedMilliseconds; }
    }

    public void Dispose()
    {
        listener.Stop();
        lock (sync)
            foreach (var s in sessions)
                s.Client.Close();
    }

    void Accept()
    {
        while (true)
        {
            var session = new Session();
            try
            {
                session.Client = listener.AcceptTcpClient();
            }
            catch (System.Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                return;
            }
            lock (sync)
            {
                sessions.Add(session);
                Push(session, NetworkDispatcher.TimeServiceId, 0, w => w.Write(Now));
                FlushAll();
            }
            new Thread(() => Serve(session)) { IsBackground = true }.Start();
        }
    }

    void Serve(Session s)
    {
        var buffer = new byte[65536];
        try
        {
            var stream = s.Client.GetStream();
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                lock (sync)
                {
                    if (!s.Parser.Parse(buffer, n))
                        break;
                    foreach (var message in s.Parser.Flush())
                        Handle(s, message);
                    FlushAll();
                }
            }
        }
        catch (System.Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException || e is InvalidOperationException)
        {
        }
        lock (sync)
        {
            Drop(s);
            FlushAll();
        }
    }

    void Handle(Session s, BinaryReader r)
    {
        byte service = r.ReadByte();
        byte fn = r.ReadByte();
        if (service == NetworkDispatcher.LoginServiceId && fn == 0)
            Login(s, r);
        else if (service == NetworkDispatcher.TimeServiceId && fn == 1)
            Reply(s, service, fn, r.ReadUInt16(), w => w.Write(Now));
        else if (service != NetworkDispatcher.PlayerServiceId && service != NetworkDispatcher.RoomServiceId)
            throw new InvalidOperationException("Unknown request " + service + "/" + fn);
        else if (s.Player == null)
        {
            // Calls that wait for a reply are told why; one-way calls are dropped.
            if ((service == NetworkDispatcher.PlayerServiceId ? PlayerRpcs : RoomRpcs).Contains(fn))
                Fail(s, service, fn, r.ReadUInt16(), "Not logged in");
        }
        else if (service == NetworkDispatcher.PlayerServiceId)
            PlayerRequest(s, fn, r);
        else
            RoomRequest(s, fn, r);
    }

    void Login(Session s, BinaryReader r)
    {
        ushort rpc = r.ReadUInt16();
        var account = Read.Readable<Account>(r);
        string auth = Read.String(r);
        Player player = FindPlayer(account);
        bool isNew = player == null;
        if (isNew)
        {
            player = new Player { Id = (uint)players.Count + 1, Account = account, Auth = auth };
            players.Add(player);
        }
        else if (player.Auth != auth)
        {
            Answer(s, NetworkDispatcher.LoginServiceId, 0, rpc, 1, w => new ELoginFailed { Reason = "wrong auth for account " + account.Id }.Write(w));
            return;
        }
        s.Player = player;
        Reply(s, NetworkDispatcher.LoginServiceId, 0, rpc, w => { Write.UInt(w, player.Id); Write.Bool(w, isNew); });
        TellFriends(player, true);
    }

    void PlayerRequest(Session s, byte fn, BinaryReader r)
    {
        const byte id = NetworkDispatcher.PlayerServiceId;
        Player me = s.Player;
        switch (fn)
        {
            case 0:
                Reply(s, id, fn, r.ReadUInt16(), w => WriteDict(w, me.Data));
                break;
            case 1:
                {
                    ushort rpc = r.ReadUInt16();
                    string key = Read.String(r);
                    Reply(s, id, fn, rpc, w => Write.Optional(Write.String)(w, me.Data.GetValueOrDefault(key)));
                    break;
                }
            case 2:
                me.Data[Read.String(r)] = Read.String(r);
                break;
            case 3:
                {
                    ushort rpc = r.ReadUInt16();
                    Player found = FindPlayer(Read.Readable<Account>(r));
                    Reply(s, id, fn, rpc, w => { w.Write(found != null); if (found != null) Write.UInt(w, found.Id); });
                    break;
                }
            case 4:
                {
                    ushort rpc = r.ReadUInt16();
                    Player found = PlayerById(Read.UInt(r));
                    Reply(s, id, fn, rpc, w => Write.Optional<Account>(Write.Writable)(w, found?.Account));
                    break;
                }
            case 5:
                {
                    ushort rpc = r.ReadUInt16();
                    Player found = PlayerById(Read.UInt(r));
                    string key = Read.String(r);
                    Reply(s, id, fn, rpc, w => Write.Optional(Write.String)(w, found?.Data.GetValueOrDefault(key)));
                    break;
                }
            case 6:
                Reply(s, id, fn, r.ReadUInt16(), w => Write.List(Write.UInt)(w, me.Friends));
                break;
            case 7:
                {
                    uint friend = Read.UInt(r);
                    if (!me.Friends.Contains(friend))
                        me.Friends.Add(friend);
                    break;
                }
            case 8:
                me.Friends.Remove(Read.UInt(r));
                break;
            case 9:
                {
                    var to = Read.List(Read.UInt)(r);
                    string name = Read.String(r);
                    string data = Read.Optional(Read.String)(r);
                    foreach (var other in sessions.Where(o => o.Player != null && to.Contains(o.Player.Id)))
                        Push(other, id, 11, w => { Write.UInt(w, me.Id); Write.String(w, name); Write.Optional(Write.String)(w, data); });
                    break;
                }
            default:
                throw new InvalidOperationException("Unknown player request " + fn);
        }
    }

    void RoomRequest(Session s, byte fn, BinaryReader r)
    {
        const byte id = NetworkDispatcher.RoomServiceId;
        uint me = s.Player.Id;
        ushort rpc = RoomRpcs.Contains(fn) ? r.ReadUInt16() : (ushort)0;
        if (fn == 2)
        {
            var created = new Room { Id = (uint)rooms.Count + 1, Name = Read.String(r) };
            rooms.Add(created);
            Reply(s, id, fn, rpc, w => Write.UInt(w, created.Id));
            return;
        }
        if (fn == 4)
        {
            var list = rooms.Select(x => new RoomInfo { RoomId = x.Id, Name = x.Name, PlayersCount = (byte)x.Members.Count, Locked = x.Locked }).ToList();
            Reply(s, id, fn, rpc, w => Write.List<RoomInfo>(Write.Writable)(w, list));
            return;
        }
        uint roomId = Read.UInt(r);
        Room room = rooms.FirstOrDefault(x => x.Id == roomId);
        if (fn == 0)
        {
            string reason = room == null ? "Room " + roomId + " does not exist" : room.Locked && !room.Members.ContainsKey(me) ? "Room " + roomId + " is locked" : null;
            if (reason == null && !room.Members.ContainsKey(me))
            {
                room.Members[me] = new Dictionary<string, string>();
                PushRoom(room, me, 13, w => { Write.UInt(w, roomId); Write.UInt(w, me); });
            }
            Reply(s, id, fn, rpc, w => { Write.Bool(w, reason == null); Write.Optional(Write.String)(w, reason); });
            return;
        }
        if (room == null)
        {
            if (rpc != 0)
                Fail(s, id, fn, rpc, "Room " + roomId + " does not exist");
            return;
        }
        switch (fn)
        {
            case 1:
                if (room.Members.Remove(me))
                    PushRoom(room, me, 14, w => { Write.UInt(w, roomId); Write.UInt(w, me); });
                break;
            case 3:
                room.Locked = Read.Bool(r);
                break;
            case 5:
                Reply(s, id, fn, rpc, w => WriteDict(w, room.Data));
                break;
            case 6:
                {
                    string key = Read.String(r);
                    Reply(s, id, fn, rpc, w => Write.Optional(Write.String)(w, room.Data.GetValueOrDefault(key)));
                    break;
                }
            case 7:
                {
                    var change = new Dictionary<string, string> { { Read.String(r), Read.String(r) } };
                    foreach (var p in change)
                        room.Data[p.Key] = p.Value;
                    PushRoom(room, me, 11, w => { Write.UInt(w, roomId); WriteDict(w, change); });
                    break;
                }
            case 8:
                Reply(s, id, fn, rpc, w =>
                {
                    w.Write(room.Members.Count);
                    foreach (var m in room.Members)
                    {
                        Write.UInt(w, m.Key);
                        WriteDict(w, m.Value);
                    }
                });
                break;
            case 9:
                {
                    var change = new Dictionary<string, string> { { Read.String(r), Read.String(r) } };
                    if (!room.Members.ContainsKey(me))
                        break;
                    foreach (var p in change)
                        room.Members[me][p.Key] = p.Value;
                    PushRoom(room, me, 12, w => { Write.UInt(w, roomId); Write.UInt(w, me); WriteDict(w, change); });
                    break;
                }
            case 10:
                {
                    string name = Read.String(r);
                    string data = Read.Optional(Read.String)(r);
                    PushRoom(room, me, 15, w => { Write.UInt(w, roomId); Write.UInt(w, me); Write.String(w, name); Write.Optional(Write.String)(w, data); });
                    break;
                }
            default:
                throw new InvalidOperationException("Unknown room request " + fn);
        }
    }

    void Drop(Session s)
    {
        if (!sessions.Remove(s))
            return;
        s.Client.Close();
        if (s.Player == null)
            return;
        uint me = s.Player.Id;
        foreach (var room in rooms.Where(x => x.Members.Remove(me)))
            PushRoom(room, me, 14, w => { Write.UInt(w, room.Id); Write.UInt(w, me); });
        TellFriends(s.Player, false);
    }

    Player FindPlayer(Account account)
    {
        return players.FirstOrDefault(p => p.Account.Source == account.Source && p.Account.Id == account.Id);
    }

    Player PlayerById(uint playerId)
    {
        return players.FirstOrDefault(p => p.Id == playerId);
    }

    void TellFriends(Player player, bool online)
    {
        foreach (var other in sessions.Where(o => o.Player != null && o.Player.Friends.Contains(player.Id)))
            Push(other, NetworkDispatcher.PlayerServiceId, 10, w => { Write.UInt(w, player.Id); Write.Bool(w, online); });
    }

    void PushRoom(Room room, uint sender, byte fn, Action<BinaryWriter> body)
    {
        foreach (var other in sessions.Where(o => o.Player != null && o.Player.Id != sender && room.Members.ContainsKey(o.Player.Id)))
            Push(other, NetworkDispatcher.RoomServiceId, fn, body);
    }

    static void WriteDict(BinaryWriter w, Dictionary<string, string> dict)
    {
        w.Write(dict.Count);
        foreach (var p in dict)
        {
            Write.String(w, p.Key);
            Write.String(w, p.Value);
        }
    }

    static void Push(Session s, byte service, byte fn, Action<BinaryWriter> body)
    {
        var w = s.Packer.BeginPack();
        w.Write(service);
        w.Write(fn);
        body(w);
        s.Packer.EndPack();
    }

    static void Answer(Session s, byte service, byte fn, ushort rpc, byte status, Action<BinaryWriter> body)
    {
        Push(s, service, fn, w => { w.Write(rpc); w.Write(status); body(w); });
    }

    static void Reply(Session s, byte service, byte fn, ushort rpc, Action<BinaryWriter> body)
    {
        Answer(s, service, fn, rpc, 0, body);
    }

    static void Fail(Session s, byte service, byte fn, ushort rpc, string message)
    {
        Answer(s, service, fn, rpc, 255, w => w.Write(message));
    }

    void FlushAll()
    {
        foreach (var s in sessions)
        {
            MemoryStream packed = s.Packer.Flush();
            try
            {
                if (packed != null)
                    s.Client.GetStream().Write(packed.GetBuffer(), 0, (int)packed.Position);
            }
            catch (System.Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }
    }
}
