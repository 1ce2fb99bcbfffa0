/*
 * Describes a request failure as a message plus an optional exception; FromException fills both
 * from one exception.
 */
using System;

namespace SydeVex.Networking
{
    public class NetworkError
    {
        public string Message { get; set; }

        public Exception Exception { get; set; }

        public static NetworkError FromException(Exception e)
        {
            return new NetworkError { Message = e.Message, Exception = e };
        }
    }
}
