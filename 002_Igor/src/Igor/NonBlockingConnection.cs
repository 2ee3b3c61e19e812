using System;
using System.Net;
using System.Net.Sockets;

namespace Igor
{
    
    /// <summary>
    /// Connect only starts the connection. Later Send or Recv calls poll it to completion.
    /// </summary>
    public class NonBlockingConnection : IConnection
    {
        private System.Exception lastException;
        private ConnectionState state = ConnectionState.Disconnected;
        private ConnectionInfo info;
        private Socket socket;
        private IAsyncResult asyncConnect;

        public NonBlockingConnection()
        {}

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
            if (state == ConnectionState.Disconnected)
            {
                try
                {
                    lastException = null;
                    asyncConnect = null;
                    info = new ConnectionInfo();
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // The socket stays blocking; only the connect is asynchronous, so Send can
                    // still block.
                    socket.Blocking = true;
                    socket.ReceiveBufferSize = 65535;
                    socket.SendBufferSize = 65535;
                    ChangeState(ConnectionState.Connecting);
                    IPAddress addr = Dns.GetHostAddresses(host)[0];
                    IPEndPoint endPoint = new IPEndPoint(addr, port);
                    // Returns with state still Connecting.
                    BeginConnect(endPoint);
                }
                catch (System.Exception e)
                {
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

        public byte[] Recv()
        {
            byte[] data = null;
            Update(() => {
                // Returns null when nothing is buffered, so callers poll. Also returns null while
                // Connecting, even on the call that completes the connection.
                if (socket.Available > 0)
                {
                    int availableSize = socket.Available;
                    byte[] availableData = new byte[availableSize];
                    int len = socket.Receive(availableData, 0, availableSize, SocketFlags.None);
                    if (len <= 0)
                        throw new System.Exception("WrongReceiveSize");
                    data = availableData;
                    info.ApplyReceive(len);
                }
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

        /// <summary>
        /// Repeated calls after disconnecting are ignored, so OnStateChanged fires once and
        /// LastException keeps the first error.
        /// </summary>
        void Disconnect(System.Exception exc)
        {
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

        void BeginConnect(IPEndPoint endPoint)
        {
            // The callback is empty; completion is detected by polling IsCompleted in
            // UpdateConnecting.
            asyncConnect = socket.BeginConnect(endPoint, ar => {}, socket);
        }

        void UpdateConnecting()
        {
            // Until the connect completes, the state stays Connecting and nothing else happens.
            if (asyncConnect.IsCompleted)
            {
                // A failed connect leaves Connected false. Throwing here routes it to Disconnect
                // with an exception recorded.
                if (!IsSocketConnected)
                    throw new System.Exception("ConnectionRefused");

                socket.EndConnect(asyncConnect);
                ChangeState(ConnectionState.Connected);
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
                            if (!IsSocketConnected)
                                throw new System.Exception("ConnectionRefused");

                            action();
                            break;
                        }
                    case ConnectionState.Connecting:
                        {
                            // While Connecting, only the connect advances. A Send payload passed
                            // in this state is neither written nor queued.
                            UpdateConnecting();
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
