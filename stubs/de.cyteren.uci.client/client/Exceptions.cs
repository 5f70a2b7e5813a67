// Stand-in for the vendor's UCI client library (IKVM-converted Java): the exceptions the callers catch.
namespace de.cyteren.com.rpc
{
    /// <summary>A failed remote call; the code is the server's error code.</summary>
    public class RpcException : global::java.lang.Exception
    {
        private readonly int _code;

        public RpcException(int code, string message, System.Exception cause = null) : base(message, cause) => _code = code;

        public int getCode() => _code;
    }
}

namespace de.cyteren.integration.uci.v30.client
{
    /// <summary>The connection or the login failed; code 401 means the login was refused.</summary>
    public class UcpConnectionFailedException : global::java.lang.Exception
    {
        private readonly int _code;

        public UcpConnectionFailedException(int code, string message, System.Exception cause = null) : base(message, cause) => _code = code;

        public int getCode() => _code;
    }
}
