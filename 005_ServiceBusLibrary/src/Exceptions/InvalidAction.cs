/*
 * Exception carrying an HTTP status code that defaults to 400 Bad Request.
 */
using System;
using System.Net;

namespace ServiceBusLibrary.Exceptions
{
    class InvalidAction : Exception
    {
        public HttpStatusCode StatusCode = HttpStatusCode.BadRequest;

        public InvalidAction()
        {
        }
    }
}
