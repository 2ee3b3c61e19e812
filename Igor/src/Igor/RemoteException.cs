/*
 * Declares three exception types deriving from Igor.Exception. CustomRemoteException offers only a
 * parameterless constructor.
 */
using System;

namespace Igor
{
    public class RemoteException : Exception
    {
        public RemoteException(string msg) : base(msg)
        {}

        public RemoteException()
        {}
    }

    public class UnknownRemoteException : Exception
    {
        public UnknownRemoteException(string msg) : base(msg)
        { }
    }

    public class CustomRemoteException : Exception 
    {
        public CustomRemoteException()
        { }
    }
}
