using System;

namespace IO.Swagger.Client
{
    /// <summary>
    /// A failed API call: the HTTP status (0 when no answer came) and the body of the answer
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// Gets the HTTP status code (0 when no answer came)
        /// </summary>
        public int ErrorCode { get; }

        /// <summary>
        /// Gets the body of the answer (the server puts a JSON {"message": ...} there)
        /// </summary>
        public object ErrorContent { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiException"/> class.
        /// </summary>
        /// <param name="errorCode">HTTP status code.</param>
        /// <param name="message">Error message.</param>
        /// <param name="errorContent">Error content.</param>
        public ApiException(int errorCode, string message, object errorContent = null) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }
}
