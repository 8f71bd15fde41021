using System;
using System.Runtime.Serialization;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// <placeholder>The exception that is thrown when an error occurs while accessing Citect Client Data.</placeholder>
    /// </summary>
    /// <remarks><placeholder>This exception is thrown when the communication with Citect SCADA has been lost.</placeholder></remarks>
    /// <seealso cref="System.Exception"/>
    [Serializable]
    public class CitectConnectionException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="CitectConnectionException"/>.
        /// </summary>
        public CitectConnectionException()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CitectConnectionException"/>.
        /// </summary>
        /// <param name="message"><placeholder>The message that describes the error.</placeholder></param>
        public CitectConnectionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CitectConnectionException"/>.
        /// </summary>
        /// <param name="message"><placeholder>The message that describes the error.</placeholder></param>
        /// <param name="innerException"><placeholder>The exception that is the cause of the current exception, or a null reference 
        ///(<c>Nothing</c> in Visual Basic) if no inner exception is specified.</placeholder></param>
        public CitectConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CitectConnectionException"/>.
        /// </summary>
        /// <param name="info"><placeholder>The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</placeholder></param>
        /// <param name="context"><placeholder>The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</placeholder></param>
        protected CitectConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
