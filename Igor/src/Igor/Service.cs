using System.Collections.Generic;
using System.IO;

namespace Igor
{
    /// <summary>
    /// Base of the generated services: sends through the ISender under its service id and keeps
    /// the calls that wait for a reply.
    /// </summary>
    public abstract class Service
    {
        readonly byte serviceId;
        readonly ISender sender;
        readonly Dictionary<ushort, Rpc> pending = new Dictionary<ushort, Rpc>();
        ushort lastId;

        protected Service(byte serviceId, ISender sender)
        {
            this.serviceId = serviceId;
            this.sender = sender;
        }

        protected T _CreateRpc<T>() where T : Rpc, new()
        {
            do
            {
                lastId++;
            } while (pending.ContainsKey(lastId));
            var rpc = new T();
            rpc._Id = lastId;
            pending[lastId] = rpc;
            return rpc;
        }

        protected BinaryWriter _BeginSend()
        {
            return sender.BeginSend(serviceId);
        }

        protected void _Send()
        {
            sender.EndSend();
        }

        /// <summary>
        /// Takes the waiting call with this id off the list; throws RpcNotFound when there is none of
        /// that type.
        /// </summary>
        protected T _FindRpc<T>(ushort id) where T : Rpc
        {
            Rpc rpc;
            if (!pending.TryGetValue(id, out rpc) || !(rpc is T))
                throw new RpcNotFound(id, typeof(T).Name);
            pending.Remove(id);
            return (T)rpc;
        }

        protected Rpc _FindRpc(ushort id)
        {
            return _FindRpc<Rpc>(id);
        }

        protected void _UnhandledRecv(string method)
        {
            throw new UnhandledRecv(method);
        }

        public abstract void _Recv(BinaryReader r);
    }
}
