/*
 * Exception for failures while adding a school: AddSchool's add button throws it with a message
 * for the user, then catches it and shows that message in a message box.
 */
using System;
using System.Runtime.Serialization;

namespace Norvelor
{
    public class AddSchoolException : Exception
    {
        public AddSchoolException()
        {
        }

        protected AddSchoolException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only this constructor is used in the shown code, and its message is shown to the user as
        /// is.
        /// </summary>
        public AddSchoolException(string message) : base(message)
        {
        }

        public AddSchoolException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
