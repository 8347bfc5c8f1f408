/*
 * Exception type with only a parameterless constructor, carrying no message.
 */
using System;

namespace DalbeRio.Exceptions
{
    public class InvalidSymetroCredentialsException : Exception
    {
        public InvalidSymetroCredentialsException() : base()
        {

        }
    }
}
