using System.Collections;

namespace Igor
{
    public interface IRpc
    {
        bool Ready { get; }

        /// <summary>
        /// Throws the error the call failed with, if any.
        /// </summary>
        void Check();

        /// <summary>
        /// Coroutine that ends once the call is Ready.
        /// </summary>
        IEnumerator Wait();
    }

    /// <summary>
    /// A call waiting for its reply. _Id is written with the request and echoed by the reply.
    /// </summary>
    public class Rpc : IRpc
    {
        System.Exception error;

        public ushort _Id { get; internal set; }

        public bool Ready { get; protected set; }

        public void _Fail(System.Exception exception)
        {
            error = exception;
            Ready = true;
        }

        public void Check()
        {
            if (error != null)
                throw error;
        }

        public IEnumerator Wait()
        {
            while (!Ready)
                yield return null;
        }
    }
}
