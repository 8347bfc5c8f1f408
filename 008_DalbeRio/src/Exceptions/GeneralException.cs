using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DalbeRio.Exceptions
{
    /// <summary>
    /// Marked serializable and paired with the protected constructor below so message and inner
    /// exception survive serialization.
    /// </summary>
    [Serializable()]
    public class GeneralException : Exception
    {
        public GeneralException() : base() { }
        public GeneralException(string message) : base(message) { }
        public GeneralException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected GeneralException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
