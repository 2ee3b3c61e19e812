/*
 * Tallies traffic for one connection: Send and Receive sum bytes, while SendCount and ReceiveCount
 * count the calls that moved them.
 */
namespace Igor
{
    public class ConnectionInfo
    {
        public uint Receive;
        public uint ReceiveCount;
        public uint Send;
        public uint SendCount;

        public void ApplySend(int len)
        {
            Send += (uint)len;
            SendCount += 1;
        }

        public void ApplyReceive(int len)
        {
            Receive += (uint)len;
            ReceiveCount += 1;
        }
    }
}
