/*
 * Declares the library's exception types, all rooted in Igor.Exception. Because that name hides
 * System.Exception inside the Igor namespace, the other files spell out System.Exception.
 */
using System;

namespace Igor
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {}

        public Exception()
        {}
    }

    public class UnknownException : Exception
    {
        public UnknownException(string message) : base(message)
        {}
    }

    public class RpcNotFound : Exception
    {
        /// <summary>
        /// RpcNotFound(5, "Foo") gives the message "Rpc 5 of type Foo not found " with its trailing
        /// space.
        /// </summary>
        public RpcNotFound(uint id, string type) : base("Rpc " + id + " of type " + type + " not found ")
        {}
    }
    
    public class UnknownServiceFunctionException : Exception
    {
        public UnknownServiceFunctionException(uint id) : base("Unknown service function " + id)
        { }
    }

    public class UnhandledRecv : Exception
    {
        public UnhandledRecv(string method)
            : base("Unhandled recv for method " + method)
        { }
    }
}
