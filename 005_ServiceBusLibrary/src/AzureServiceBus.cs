/*
 * Exposes Active Directory user, organizational unit and domain operations as REST handlers that
 * return JSON. Each instance reads the AD host, username, password and domain from the incoming
 * request's headers. It turns the domain into an LDAP DC path and builds four directory services
 * from these values, so every call runs with the caller's credentials. Each handler sets a success
 * status, calls one or two services, and converts failures into WebFaultException. Authentication
 * failures become 403, an existing principal on create becomes 400, and other errors become 502.
 * The status check is the exception: it reports every failure as 400.
 */
using ActiveDirectoryLibrary;
using ServiceBusLibrary.Requests;
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using System.ServiceModel.Dispatcher;
using System.Security.Authentication;
using System.Net;

namespace ServiceBusLibrary
{
    [ServiceBehavior]
    public class AzureServiceBus : ServiceBusContract
    {
        private DomainService DomainService { get; set; }

        private UserService UserService { get; set; }

        private CoreService CoreService { get; set; }

        private OrganizationalUnitService OrganizationalUnitService { get; set; }

        /// <summary>
        /// Must run while a request is being handled, because it reads WebOperationContext.Current.
        /// A missing header yields null, which is passed on to the services as is.
        /// </summary>
        public AzureServiceBus()
        {
            string AdHost = WebOperationContext.Current.IncomingRequest.Headers["MsAdHost"] as string;

            string AdUsername = WebOperationContext.Current.IncomingRequest.Headers["MsAdUsername"] as string;

            string AdPassword = WebOperationContext.Current.IncomingRequest.Headers["MsAdPassword"] as string;

            string AdDomain = WebOperationContext.Current.IncomingRequest.Headers["MsAdDomain"] as string;

            // A domain of corp.example.com becomes DC=corp,DC=example,DC=com once the next line
            // joins the parts with commas. A missing domain header is treated as empty rather than
            // throwing.
            string[] AdDomainParts = (AdDomain ?? "").Split('.').Select(domainComponent => "DC=" + domainComponent).ToArray();

            string DomainContext = String.Join(",", AdDomainParts);

            // The domain service receives only the credentials, not the host or the DC path.
            DomainService = new DomainService(AdUsername, AdPassword);

            UserService = new UserService(AdHost, AdUsername, AdPassword, DomainContext);

            CoreService = new CoreService(AdHost, AdUsername, AdPassword, DomainContext);

            OrganizationalUnitService = new OrganizationalUnitService(AdHost, AdUsername, AdPassword, DomainContext);
        }

        public List<ActiveDirectoryLibrary.Models.User> GetUsers()
        {
            System.Collections.Specialized.NameValueCollection queryParams = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters;

            try
            {
                // The ou query parameter is optional; when it is absent, the lookup is skipped.
                DirectoryEntry OrganizationalUnit = queryParams["ou"] != null ? OrganizationalUnitService.GetOrganizationalUnitById(queryParams["ou"]) : null;

                // If no OU was given, or the lookup yielded null, the listing falls back to
                // GetAllUsers.
                List<ActiveDirectoryLibrary.Models.User> Users = OrganizationalUnit != null ? UserService.GetUsersInOrganizationalUnit(OrganizationalUnit) : UserService.GetAllUsers();

                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                return Users;
            }
            catch (AuthenticationException e)
            {
                // Authentication failures surface as 403, with the exception message as the body.
                // The broader catch below maps everything else to 502.
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }
        }

        public ActiveDirectoryLibrary.Models.User GetUser(string userId)
        {
            try
            {
                // Setting OK before the call does no harm on failure, because the thrown
                // WebFaultException carries its own status code.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                return UserService.GetUser(userId);
            }
            catch (AuthenticationException e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }
        }

        public ActiveDirectoryLibrary.Models.User CreateUser(ActiveDirectoryLibrary.Models.User user)
        {
            try
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                // A user with an OU id is created inside that unit; otherwise the single-argument
                // overload decides where the user goes.
                if (user.OrganizationalUnitId != null)
                {
                    var ou = OrganizationalUnitService.GetOrganizationalUnitById(user.OrganizationalUnitId);

                    return UserService.CreateUser(user, ou);
                }
            
                return UserService.CreateUser(user);
            }
            catch (AuthenticationException e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (PrincipalExistsException e)
            {
                // A duplicate principal is the caller's error, so it maps to 400 instead of the
                // 502 used for other failures.
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }
        }

        public ActiveDirectoryLibrary.Models.User UpdateUser(string userId, ActiveDirectoryLibrary.Models.User user)
        {
            try
            {
                var outgoingResponse = WebOperationContext.Current.OutgoingResponse;

                outgoingResponse.StatusCode = HttpStatusCode.OK;

                // The id comes from the URL path and the changes from the PATCH body; the service
                // returns the updated user.
                return UserService.UpdateUser(userId, user);
            }
            catch (AuthenticationException e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }

        }

        public void DeleteUser(string userId)
        {
            try
            {
                // A successful delete yields 204 with no body.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NoContent;

                UserService.DeleteUser(userId);
            }
            catch (AuthenticationException e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }
        }

        public void StatusCheck()
        {
            try
            {
                // A credential failure comes back as false rather than as an exception, so it is
                // turned into one below to reach the shared 400 handler.
                var connectionValid = CoreService.ConnectionValid();

                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                if (!connectionValid)
                    throw new Exception("Username or password is incorrect");
            }
            catch (Exception e)
            {
                // Unlike the other handlers, this one reports every failure as 400, including
                // connection errors.
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
        }

        public List<ActiveDirectoryLibrary.Models.OrganizationalUnit> GetOrganizationalUnits()
        {
            try
            {
                // Unlike GetUsers, no filter is read here, and the whole OU list is returned.
                var OrganizationalUnits = OrganizationalUnitService.GetAllOrganizationalUnits();

                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                return OrganizationalUnits;
            }
            catch (AuthenticationException e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }
        }

        public List<ActiveDirectoryLibrary.Models.Domain> GetDomains()
        {
            try
            {
                // Domain listing uses only the credentials given to DomainService in the
                // constructor.
                var Domains = DomainService.GetAllDomains();
            
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                return Domains;
            }
            catch (AuthenticationException e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadGateway);
            }
        }
    }
}
