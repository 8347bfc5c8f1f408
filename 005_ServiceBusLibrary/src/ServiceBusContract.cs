/*
 * Declares the JSON REST routes under active-directory that the relay exposes; each route maps to
 * one AzureServiceBus handler.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using ActiveDirectoryLibrary.Models;

namespace ServiceBusLibrary
{
    [ServiceContract]
    interface ServiceBusContract
    {
        /// <summary>
        /// The implementation reads the ou filter from the query string, so it does not appear in
        /// this template.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/users", RequestFormat = WebMessageFormat.Json)]
        List<User> GetUsers();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/users/{userId}", RequestFormat = WebMessageFormat.Json)]
        User GetUser(string userId);

        /// <summary>
        /// The body is deserialized as a User; the same path with GET lists users.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/users", RequestFormat = WebMessageFormat.Json)]
        User CreateUser(User user);

        /// <summary>
        /// The userId path segment binds to the userId parameter by name, and the body binds to
        /// user.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PATCH", ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/users/{userId}", RequestFormat = WebMessageFormat.Json)]
        User UpdateUser(string userId, User user);

        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/users/{userId}", RequestFormat = WebMessageFormat.Json)]
        void DeleteUser(string userId);

        /// <summary>
        /// Returns no body; success or failure is carried only by the status code.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/status", RequestFormat = WebMessageFormat.Json)]
        void StatusCheck();

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/organizational-units", RequestFormat = WebMessageFormat.Json)]
        List<OrganizationalUnit> GetOrganizationalUnits();

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "active-directory/domains", RequestFormat = WebMessageFormat.Json)]
        List<Domain> GetDomains();
    }
}
