/*
 * Client side of a time service with two functions. Function 0 is a server-pushed SetOrigin
 * notification forwarded to Listener. Function 1 is a Sync request whose reply, matched by request
 * id, carries the server time as a long. _Recv reads the function id and dispatches, and other ids
 * throw UnknownServiceFunctionException.
 */
using System.IO;

namespace Protocol {
	public class ServiceTime : Igor.Service, IServiceTime {
		public IServiceTimeListener Listener { get; set; }

		public interface IRpc_Sync : Igor.IRpc {
            long ServerTime { get; }
        }

        public class Rpc_Sync : Igor.Rpc, IRpc_Sync {
            public long ServerTime { get; private set; }

            public void _Success(long serverTime) {
                ServerTime = serverTime;
                Ready = true;
            }
        }

		private void Recv_SetOrigin(BinaryReader r) {
			long serverTime = Igor.Read.Long(r);
			if(Listener != null) {
				Listener.SetOrigin(serverTime);
			} else {
				_UnhandledRecv("SetOrigin");
			}
		}

        /// <summary>
        /// Sends only the function id and the Rpc id; the caller waits on the returned Rpc and then
        /// reads ServerTime.
        /// </summary>
        public IRpc_Sync Sync() {
            Rpc_Sync rpc = _CreateRpc<Rpc_Sync>();
            var w = _BeginSend();
            w.Write((byte)1);
            w.Write(rpc._Id);
            _Send();
            return rpc;
        }

        /// <summary>
        /// Status 0 completes the Rpc with the server time; status 255 fails it with the remote
        /// exception message.
        /// </summary>
        private void Recv_Sync(BinaryReader r) {
            ushort id = r.ReadUInt16();
            byte status = r.ReadByte();
            switch (status) {
                case 0:
                    long serverTime = Igor.Read.Long(r);
                    _FindRpc<Rpc_Sync>(id)._Success(serverTime);
                    break;
                case 255:
                    string exceptionMessage = r.ReadString();
                    _FindRpc<Rpc_Sync>(id)._Fail(new Igor.UnknownRemoteException(exceptionMessage));
                    break;
            }
        }

		public ServiceTime(byte serviceId, Igor.ISender sender) : base(serviceId, sender) { }

        public override void _Recv(BinaryReader r) {
            byte funcId = r.ReadByte();
			switch(funcId) {
				case 0:
					Recv_SetOrigin(r);
					break;
                case 1:
                    Recv_Sync(r);
                    break;
                default:
                    throw new Igor.UnknownServiceFunctionException(funcId);
            }
		}
	}
}
