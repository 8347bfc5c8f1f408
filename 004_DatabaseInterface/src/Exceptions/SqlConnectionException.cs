/*
 * An exception type raised by the connection builders when opening a test connection fails, with
 * the standard exception constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace DatabaseInterface.Exceptions
{
    public class SqlConnectionException : Exception
    {
        public SqlConnectionException()
        {
        }

        /// <summary>
        /// This is the serialization constructor, used when the exception is rebuilt from
        /// serialized data.
        /// </summary>
        protected SqlConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SqlConnectionException(string message) : base(message)
        {
        }

        public SqlConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
