/*
 * Exercises the protocol's building blocks without a network: presence bitfields and record
 * serialization, Dispatcher framing over an in-memory connection, the Singleton registry of
 * components, and JSON output. LoopConnection stands in for a socket. Whatever the Dispatcher
 * sends piles up in Sent, and Recv hands back queued chunks one at a time, so a test can replay
 * sent bytes split in any way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Igor;
using NiceJson;
using Protocol;
using UnityEngine;
using Xunit;

public class IgorTests : EngineTest
{
    class LoopConnection : IConnection
    {
        public readonly Queue<byte[]> Incoming = new Queue<byte[]>();
        public readonly MemoryStream Sent = new MemoryStream();
        public Action<IConnection> OnStateChanged { get; set; }
        public System.Exception LastException { get; set; }
        public ConnectionState State { get; set; } = ConnectionState.Connected;
        public ConnectionInfo Info { get; } = new ConnectionInfo();
        public void Connect(string host, int port) { }
        public void Disconnect() { State = ConnectionState.Disconnected; }
        public void Send(byte[] data, int size) { Sent.Write(data, 0, size); }
        public byte[] Recv() { return Incoming.Count > 0 ? Incoming.Dequeue() : null; }
    }

    [Fact]
    public void BitFieldWritesPresenceBitsInFieldOrder()
    {
        // Ten flags pack high bit first. Fields 0 and 2 give 1010 0000 = 0xA0, and field 9, the
        // second bit of the next byte, gives 0x40.
        var bits = new BitField(true, false, true, false, false, false, false, false, false, true);
        var stream = new MemoryStream();
        bits.Write(new BinaryWriter(stream));
        Assert.Equal(new byte[] { 0xA0, 0x40 }, stream.ToArray());

        var read = new BitField(10);
        stream.Position = 0;
        read.Read(new BinaryReader(stream));
        for (int i = 0; i < 10; i++)
            Assert.Equal(bits[i], read[i]);

        var account = new Account { Source = AccountSource.GooglePlay, Id = "player-1" };
        stream = new MemoryStream();
        account.Write(new BinaryWriter(stream));
        stream.Position = 0;
        var copy = new Account();
        copy.Read(new BinaryReader(stream));
        Assert.Equal(AccountSource.GooglePlay, copy.Source);
        Assert.Equal("player-1", copy.Id);
        // Writing a RoomInfo whose fields were never set throws ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => new RoomInfo().Write(new BinaryWriter(new MemoryStream())));
    }

    [Fact]
    public void DispatcherFramesMessagesAndSplitsThemFromAnyChunks()
    {
        var connection = new LoopConnection();
        var dispatcher = new Dispatcher(connection);
        dispatcher.BeginSend(7).Write("hello");
        dispatcher.EndSend();
        dispatcher.BeginSend(9).Write(42u);
        dispatcher.EndSend();
        // EndSend only queues the framed message, and nothing reaches the connection until
        // FlushSend.
        Assert.Equal(0, connection.Sent.Length);
        dispatcher.FlushSend();
        byte[] sent = connection.Sent.ToArray();
        // Each message gets a 4-byte length. The first body is the id plus length-prefixed "hello"
        // (1 + 1 + 5 = 7), and the second is the id plus a uint (1 + 4 = 5).
        Assert.Equal(4 + 7 + 4 + 5, sent.Length);

        // Feeding the frames back one byte per chunk proves the parser keeps partial data across
        // RecvAll calls.
        foreach (byte b in sent)
            connection.Incoming.Enqueue(new[] { b });
        var messages = new List<BinaryReader>();
        while (connection.Incoming.Count > 0)
            messages.AddRange(dispatcher.RecvAll());
        Assert.Equal(2, messages.Count);
        Assert.Equal(7, messages[0].ReadByte());
        Assert.Equal("hello", messages[0].ReadString());
        Assert.Equal(9, messages[1].ReadByte());
        Assert.Equal(42u, messages[1].ReadUInt32());

        // A length field of all ones yields no message and disconnects the connection.
        connection.Incoming.Enqueue(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1 });
        Assert.Empty(dispatcher.RecvAll());
        Assert.Equal(ConnectionState.Disconnected, connection.State);
    }

    [Fact]
    public void SingletonKeepsTheFirstInstanceUntilItIsDestroyed()
    {
        var first = new GameObject("first");
        var time = first.AddComponent<ServerTime>();
        var second = new GameObject("second");
        second.AddComponent<ServerTime>();
        Assert.Same(time, Singleton<IServerTime>.Instance);
        // The duplicate's GameObject is destroyed, and Unity's overloaded == makes a destroyed
        // object compare equal to null.
        Assert.True(second == null);

        UnityEngine.Object.Destroy(first);
        // Destroying the holder clears the instance, and the next component registers in its
        // place. Mock(null) clears it directly.
        Assert.Null(Singleton<IServerTime>.Instance);
        var third = new GameObject("third").AddComponent<ServerTime>();
        Assert.Same(third, Singleton<IServerTime>.Instance);
        Singleton<IServerTime>.Mock(null);
        Assert.Null(Singleton<IServerTime>.Instance);
    }

    [Fact]
    public void JsonWritesNestingNullsAndEscapedKeys()
    {
        var inner = new JsonArray();
        inner.Add(null);
        inner.Add(new JsonObject());
        inner.Add(new JsonArray());
        var root = new JsonObject();
        // The key holds a quote, a backslash and a newline, and each must come out escaped. Null
        // values, an empty object and an empty array keep their places in order.
        root["quote\"back\\slash\nline"] = null;
        root["list"] = inner;
        Assert.Equal("{\"quote\\\"back\\\\slash\\nline\":null,\"list\":[null,{},[]]}", root.ToJsonString());
    }
}
