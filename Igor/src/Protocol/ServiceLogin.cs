/*
 * Client-side stub for a login service. Login writes function byte 0, the RPC id, the account and
 * the auth string, sends them, and returns a pending RPC handle. When a reply arrives, _Recv
 * dispatches on the function byte to Recv_Login. Recv_Login matches the reply to the pending RPC
 * by its 16-bit id and completes it with either success data or a failure exception.
 */
using System.IO;
using Igor;

namespace Protocol
{
	public class ServiceLogin : Igor.Service, IServiceLogin
	{
		public ServiceLogin(byte serviceId, Igor.ISender sender) : base(serviceId, sender)
		{
		}

		public IServiceLoginListener Listener { get; set; }

		public class Rpc_Login : Rpc, IRpc_Login
		{
			public System.UInt32 Id { get; private set; }

			public bool IsNew { get; private set; }

			public void _Success(System.UInt32 id, bool isNew)
			{
				Id = id;
				IsNew = isNew;
				Ready = true;
			}
		}

		public interface IRpc_Login : Igor.IRpc
		{
			System.UInt32 Id { get; }
			bool IsNew { get; }
		}

		public ServiceLogin.IRpc_Login Login(Account account, string auth)
		{
			var result = _CreateRpc<Rpc_Login>();
			var w = _BeginSend();
			w.Write((byte) 0); // fn
			w.Write(result._Id);
			if (account != null)
				Write.Writable(w, account);
			else throw new System.ArgumentNullException("account");
			if (auth != null)
				Write.String(w, auth);
			else throw new System.ArgumentNullException("auth");
			_Send();
			return result;
		}

		void Recv_Login(BinaryReader r)
		{
			var rpcId = r.ReadUInt16();
			// Status byte: 0 carries the account id and the new-account flag, 1 a login-failure
			// payload, and 255 an unknown remote error text. Any other status completes no RPC.
			switch (r.ReadByte())
			{
				case 0:
				{
					var id = Read.UInt(r);
					var isNew = Read.Bool(r);
					_FindRpc<Rpc_Login>(rpcId)._Success(id, isNew);
				}
					break;
				case 1:
				{
					var e = Read.Readable<ELoginFailed>(r);
					_FindRpc(rpcId)._Fail(e);
				}
					break;
				case 255:
				{ // ExUnknown
					var s = r.ReadString();
					_FindRpc(rpcId)._Fail(new UnknownRemoteException(s));
				}
					break;
			}
		}

		public override void _Recv(System.IO.BinaryReader r)
		{
			var fn = r.ReadByte();
			switch (fn)
			{
				case 0:
					Recv_Login(r); break;
				default: throw new UnknownServiceFunctionException(fn);
			}
		}
	}
}
