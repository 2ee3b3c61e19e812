/*
 * Runs a TCP client connection whose connect, send and receive calls block the calling thread.
 * Connect moves the state from Disconnected through Connecting to Connected. Each later Send and
 * Recv goes through Update, which runs the socket work only while Connected. An exception inside
 * Update or Connect is caught and turned into Disconnect(exc), which closes the socket, stores the
 * exception in LastException and reports Disconnected through OnStateChanged. Callers therefore
 * learn of failures by watching State, not by catching.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Igor
{
    
    public class BlockingConnection : IConnection
    {
        private System.Exception lastException;
        private ConnectionState state = ConnectionState.Disconnected;
        private ConnectionInfo info;
        private Socket socket;

        public BlockingConnection()
        {}

        /// <summary>
        /// Invoked after each state change with this connection; the new state is read from State.
        /// </summary>
        public Action<IConnection> OnStateChanged { get; set; }

        public System.Exception LastException
        {
            get { return lastException; }
        }

        public ConnectionState State
        {
            get { return state; }
        }

        public ConnectionInfo Info
        {
            get { return info; }
        }

        public void Connect(string host, int port)
        {
            // Connect is ignored unless the connection is Disconnected, so a second call while
            // Connecting or Connected does nothing.
            if (state == ConnectionState.Disconnected)
            {
                try
                {
                    lastException = null;
                    // A fresh ConnectionInfo per attempt restarts the byte and call counters.
                    info = new ConnectionInfo();
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Blocking = true;
                    socket.ReceiveBufferSize = 65535;
                    socket.SendBufferSize = 65535;
                    ChangeState(ConnectionState.Connecting);
                    // Only the first resolved address is tried. The socket is InterNetwork, so the
                    // first IPv4 address is taken.
                    IPAddress addr = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
                    // If the host has no IPv4 address, addr is null, the IPEndPoint constructor
                    // throws and the catch below disconnects.
                    IPEndPoint endPoint = new IPEndPoint(addr, port);
                    socket.Connect(endPoint);
                    ChangeState(ConnectionState.Connected);
                }
                catch (System.Exception e)
                {
                    // A failure after ChangeState(Connecting) ends in Disconnected with the
                    // exception kept. One thrown earlier leaves the state Disconnected, which
                    // Disconnect(exc) ignores, so LastException stays null.
                    Disconnect(e);
                }
            }
        }

        public void Disconnect()
        {
            Disconnect(null);
        }

        public void Send(byte[] data, int size)
        {
            // Loops until all size bytes are out, since Socket.Send may take fewer than asked, and
            // each partial send counts once in SendCount. Outside Connected the data is dropped
            // without error.
            Update(() => {
                int index = 0;
                while (index < size)
                {
                    int len = socket.Send(data, index, size - index, SocketFlags.None);
                    if (len <= 0)
                        throw new System.Exception("WrongSendSize");
                    index += len;
                    info.ApplySend(len);
                }
            });
        }

        /// <summary>
        /// Blocks until at least one byte arrives, then takes whatever the socket already holds in
        /// one more call: with 99 more bytes waiting the result is a 100-byte array. A zero-length
        /// receive, as on the peer closing, ends in Disconnect. Returns null when not Connected or
        /// after a failure.
        /// </summary>
        public byte[] Recv()
        {
            byte[] data = null;
            Update(() => {
                byte[] firstBuffer = new byte[1];
                int firstLen = socket.Receive(firstBuffer, 0, firstBuffer.Length, SocketFlags.None);
                if (firstLen <= 0)
                    throw new System.Exception("WrongReceiveSize");
                
                if (socket.Available > 0)
                {
                    int availableSize = socket.Available;
                    byte[] availableData = new byte[availableSize + 1];
                    availableData[0] = firstBuffer[0];
                    firstLen = socket.Receive(availableData, 1, availableSize, SocketFlags.None);
                    if (firstLen <= 0)
                        throw new System.Exception("WrongReceiveSize");
                    data = availableData;
                }
                else
                {
                    data = firstBuffer;
                }
                info.ApplyReceive(data.Length);
            });

            return data;
        }

        bool IsSocketConnected
        {
            get
            {
                return socket != null && socket.Connected;
            }
        }

        void ChangeState(ConnectionState newState)
        {
            state = newState;
            if (OnStateChanged != null)
                OnStateChanged (this);
        }

        void Disconnect(System.Exception exc)
        {
            // Calls after the first are no-ops, so OnStateChanged fires once per disconnect.
            if (state != ConnectionState.Disconnected)
            {
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
                lastException = exc;
                ChangeState(ConnectionState.Disconnected);
            }
        }

        void Update(Action action)
        {
            try
            {
                switch (state)
                {
                    case ConnectionState.Connected:
                        {
                            // Socket.Connected reflects the last socket operation, so State can
                            // still read Connected after the link is gone; a false value is turned
                            // into a disconnect here.
                            if (!IsSocketConnected)
                                throw new System.Exception("ConnectionRefused");

                            action();
                            break;
                        }
                    case ConnectionState.Connecting:
                        {
                            break;
                        }
                    case ConnectionState.Disconnected:
                        {
                            break;
                        }
                }
            }
            catch (System.Exception e)
            {
                Disconnect(e);
            }
        }
    }
}
