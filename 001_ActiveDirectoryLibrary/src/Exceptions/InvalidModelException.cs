/*
 * Exception type adding no members beyond those inherited from Exception.
 */
using System;

namespace ActiveDirectoryLibrary.Exceptions
{
    public class InvalidModelException : Exception
    {
    }
}
