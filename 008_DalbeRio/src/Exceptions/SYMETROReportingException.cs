using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DalbeRio.Exceptions
{
    /// <summary>
    /// Thrown by the Symetro report path with a location tag, the engine's error text and the
    /// report name in its message.
    /// </summary>
    [Serializable()]
    public class SYMETROReportingException : System.Exception
    {
        public SYMETROReportingException() : base() { }
        public SYMETROReportingException(string message) : base(message) { }
        public SYMETROReportingException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected SYMETROReportingException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
