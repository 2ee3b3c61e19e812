using System;

namespace Igor
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// A byte stream to the server. Send and Recv never throw: a failure disconnects and is kept
    /// in LastException.
    /// </summary>
    public interface IConnection
    {
        Action<IConnection> OnStateChanged { get; set; }
        System.Exception LastException { get; }
        ConnectionState State { get; }
        ConnectionInfo Info { get; }
        void Connect(string host, int port);
        void Disconnect();
        void Send(byte[] data, int size);
        byte[] Recv();
    }

    public interface ISender
    {
        System.IO.BinaryWriter BeginSend(byte serviceId);
        void EndSend();
    }

    public interface IReadable
    {
        void Read(System.IO.BinaryReader reader);
    }

    public interface IWritable
    {
        void Write(System.IO.BinaryWriter writer);
    }
}
