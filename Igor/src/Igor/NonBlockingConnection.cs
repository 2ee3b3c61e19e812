/*
 * Runs a TCP client connection whose connect does not block the caller: Connect starts an
 * asynchronous connect and returns while Connecting. The connect only advances when the caller
 * later calls Send or Recv. Their shared Update polls the pending result, switches to Connected
 * and then sends any bytes queued in pendingSend. After that, Update runs the socket work as the
 * blocking class does, and an exception becomes Disconnect(exc) with the cause in LastException
 * and the change reported through OnStateChanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Igor
{
    
    public class NonBlockingConnection : IConnection
    {
        private System.Exception lastException;
        private ConnectionState state = ConnectionState.Disconnected;
        private ConnectionInfo info;
        private Socket socket;
        /// <summary>
        /// Handle of the connect in progress, polled by UpdateConnecting until IsCompleted.
        /// </summary>
        private IAsyncResult asyncConnect;
        /// <summary>
        /// Bytes given to Send while Connecting, in call order. It is emptied by Connect and again
        /// once the bytes are handed off after connecting.
        /// </summary>
        private MemoryStream pendingSend = new MemoryStream();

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
                    // Clearing here keeps bytes queued for an earlier attempt from going out on
                    // this one.
                    pendingSend.SetLength(0);
                    info = new ConnectionInfo();
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Blocking = true;
                    socket.ReceiveBufferSize = 65535;
                    socket.SendBufferSize = 65535;
                    ChangeState(ConnectionState.Connecting);
                    // The socket is InterNetwork, so the first IPv4 address is taken.
                    IPAddress addr = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
                    IPEndPoint endPoint = new IPEndPoint(addr, port);
                    BeginConnect(endPoint);
                }
                catch (System.Exception e)
                {
                    // A failure before ChangeState(Connecting) leaves the state Disconnected,
                    // which Disconnect(exc) ignores, so LastException stays null.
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
            // While Connecting the payload is kept, and sent first once connected.
            if (state == ConnectionState.Connecting)
                pendingSend.Write(data, 0, size);
            // In Connected the loop sends all size bytes, counting each partial send. In
            // Disconnected nothing is sent or kept.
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
                // Unlike the blocking class, Recv never waits: with no bytes Available, or outside
                // Connected, it returns null.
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
            // The callback does nothing, and completion is seen only by polling IsCompleted. A
            // caller that never calls Send or Recv therefore stays Connecting.
            asyncConnect = socket.BeginConnect(endPoint, ar => {}, socket);
        }

        void UpdateConnecting()
        {
            if (asyncConnect.IsCompleted)
            {
                // A refused or failed connect completes with the socket not connected, and this
                // throw ends in Disconnect through the catch in Update.
                if (!IsSocketConnected)
                    throw new System.Exception("ConnectionRefused");

                socket.EndConnect(asyncConnect);
                ChangeState(ConnectionState.Connected);
                // ToArray copies the queue before it is cleared. The recursive Send now runs in
                // Connected, so the bytes go straight to the socket and are not queued again. For
                // example, 10 bytes queued while Connecting are sent on the first Update after the
                // connect completes.
                byte[] pending = pendingSend.ToArray();
                pendingSend.SetLength(0);
                if (pending.Length > 0)
                    Send(pending, pending.Length);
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
                            // in this state waits in pendingSend.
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
