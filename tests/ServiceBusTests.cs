/*
 * Drives the Active Directory link through a Service Bus relay URI against a local LDAP server,
 * which acts as the one shared fixture. Before each test the constructor deletes every person and
 * organizational unit entry, then loads ou=people with two users, one carrying a display name and
 * mail and one without them. Every request goes through Send. Send starts the relay listener once
 * through the lazy Link, adds MsAd* headers naming the LDAP host and admin credentials, and
 * returns the status and body even for error replies. Replies are parsed into User models with
 * DataContractJsonSerializer, and Shell runs the ldap command-line tools through bash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using ActiveDirectoryLibrary.Models;
using Microsoft.ServiceBus;
using Xunit;

namespace Tests
{
    /// <summary>
    /// S8: the AD link, opened as the comms service opens it, reached over HTTP with the MsAd*
    /// headers; the directory is the slapd that test.sh starts (stubs/Directory/slapd.sh), with
    /// ou=people, a user with a logon name and one without put in before each test.
    /// </summary>
    [Collection("directory")]
    public class ServiceBusTests
    {
        /// <summary>
        /// Base and Admin feed both the shell commands and the MsAdUsername header, so the DN that
        /// binds over HTTP is the same one that loads the directory.
        /// </summary>
        const string Ldap = "ldap://127.0.0.1:3389", Base = "dc=example,dc=test", Admin = "cn=admin," + Base, AdminPassword = "adminpw";
        const string LicenceKey = "servicebus-tests-key";
        /// <summary>
        /// Lazy starts the listener once, on the first Send, and every later request reuses the
        /// same relay address built from LicenceKey.
        /// </summary>
        static readonly Lazy<Uri> Link = new Lazy<Uri>(() =>
        {
            new ServiceBusLibrary.ServiceBus(LicenceKey).Listen();
            return ServiceBusEnvironment.CreateServiceUri("https", "sample-relay-test", "edusync/" + LicenceKey);
        });

        public ServiceBusTests()
        {
            // Lists every person and OU DN on one line each (ldif-wrap=no), strips "dn: " with sed
            // and deletes subtrees with -r; -c keeps ldapdelete going past errors such as entries
            // already gone.
            Shell($"ldapsearch -x -H {Ldap} -b {Base} -LLL -o ldif-wrap=no '(|(objectClass=inetOrgPerson)(objectClass=organizationalUnit))' dn" +
                $" | sed -n 's/^dn: //p' | ldapdelete -x -H {Ldap} -D {Admin} -w {AdminPassword} -r -c", null);
            // The LDIF is fed on stdin; the second user lacks givenName, mail and displayName,
            // which is why the user list leaves it out.
            Shell($"ldapadd -x -H {Ldap} -D {Admin} -w {AdminPassword}", $@"dn: ou=people,{Base}
objectClass: organizationalUnit
objectClass: extensibleObject
ou: people
objectCategory: organizationalUnit

dn: cn=Ada Lovelace,ou=people,{Base}
objectClass: inetOrgPerson
cn: Ada Lovelace
givenName: Ada
sn: Lovelace
uid: ada
mail: ada@example.test
displayName: ada@example.test

dn: cn=No Logon,ou=people,{Base}
objectClass: inetOrgPerson
cn: No Logon
sn: Logon
uid: nologon
");
        }

        [Fact]
        public void StatusCheckAcceptsOnlyTheRightPassword()
        {
            Assert.Equal(200, Send("GET", "status").status);
            // A wrong password comes back as a 400 with a JSON string body rather than an
            // exception, because Send also reads error responses.
            Assert.Equal((400, "\"Username or password is incorrect\""), Send("GET", "status", password: "wrong"));
        }

        [Fact]
        public void ListUsersLeavesOutUsersWithoutALogonName()
        {
            var (status, body) = Send("GET", "users");
            Assert.Equal(200, status);
            User ada = Assert.Single(Read<List<User>>(body));
            Assert.Equal(("Ada", "Lovelace", "ada@example.test", "ada", true), (ada.FirstName, ada.LastName, ada.LogonName, ada.AccountName, ada.Enabled));
        }

        [Fact]
        public void GetUserFindsTheUserByAnyIdentity()
        {
            User listed = Read<List<User>>(Send("GET", "users").body).Single();
            // Looks the user up both by account name and by the GUID the list reported, and both
            // must resolve to the same entry.
            foreach (string id in new[] { "ada", listed.Guid.ToString() })
            {
                var (status, body) = Send("GET", "users/" + id);
                Assert.Equal(200, status);
                User user = Read<User>(body);
                Assert.Equal((listed.Guid, "Ada", "Lovelace", "ada@example.test"), (user.Guid, user.FirstName, user.LastName, user.LogonName));
            }
            // An unknown id answers 502, the same code a directory failure gets.
            Assert.Equal(502, Send("GET", "users/nobody").status);
        }

        [Fact]
        public void CreateUserWithAPasswordThenAgainIsRefused()
        {
            string grace = "{\"FirstName\":\"Grace\",\"LastName\":\"Hopper\",\"LogonName\":\"grace@example.test\",\"AccountName\":\"grace\",\"Email\":\"grace@navy.test\",\"Description\":\"Admiral\",\"Password\":\"cobol\"}";
            var (status, body) = Send("POST", "users", grace);
            Assert.Equal(200, status);
            User created = Read<User>(body);
            // PasswordSet is true because the body carried a Password, and binding with it through
            // ldapwhoami proves the password works.
            Assert.Equal(("Grace", "Hopper", "grace", "grace@navy.test", true), (created.FirstName, created.LastName, created.AccountName, created.Email, created.PasswordSet));
            Assert.NotNull(created.Guid);
            // The new entry is created directly under the base DN, not under ou=people.
            Assert.Contains("cn=Grace Hopper," + Base, Shell($"ldapwhoami -x -H {Ldap} -D 'cn=Grace Hopper,{Base}' -w cobol", null));
            Assert.Equal(2, Read<List<User>>(Send("GET", "users").body).Count);

            // Posting the same user a second time is refused with 400.
            Assert.Equal(400, Send("POST", "users", grace).status);
        }

        [Fact]
        public void UpdateUserChangesOnlyTheFieldsGiven()
        {
            var (status, body) = Send("PATCH", "users/ada", "{\"FirstName\":\"Augusta\"}");
            Assert.Equal(200, status);
            Assert.Equal(("Augusta", "Lovelace", "ada@example.test", "ada"), Names(Read<User>(body)));
            Assert.Equal(("Augusta", "Lovelace", "ada@example.test", "ada"), Names(Read<User>(Send("GET", "users/ada").body)));
            Assert.Equal(200, Send("PATCH", "users/nobody", "{\"FirstName\":\"Augusta\"}").status);   // no such user: null
        }

        [Fact]
        public void DeleteUserRemovesItFromTheList()
        {
            // Delete answers 204 with an empty body, so Read is not applied to it.
            Assert.Equal(204, Send("DELETE", "users/ada").status);
            Assert.Empty(Read<List<User>>(Send("GET", "users").body));
            Assert.Equal(502, Send("GET", "users/ada").status);
        }

        [Fact]
        public void AFailingDirectoryAnswers502()
        {
            // Nothing listens for LDAP on localhost port 1, so the directory connection fails and
            // the link answers 502.
            Assert.Equal(502, Send("GET", "users", host: "127.0.0.1:1").status);
        }

        static (string, string, string, string) Names(User user) => (user.FirstName, user.LastName, user.LogonName, user.AccountName);

        static (int status, string body) Send(string method, string path, string json = null, string password = AdminPassword, string host = "127.0.0.1:3389")
        {
            var request = (HttpWebRequest) WebRequest.Create(new Uri(Link.Value, "active-directory/" + path));
            request.Method = method;
            request.Headers["MsAdHost"] = host;
            request.Headers["MsAdUsername"] = Admin;
            request.Headers["MsAdPassword"] = password;
            request.Headers["MsAdDomain"] = "example.test";
            if (json != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json";
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse) request.GetResponse(); }
            catch (WebException e) when (e.Response is HttpWebResponse failed) { response = failed; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return ((int) response.StatusCode, reader.ReadToEnd());
        }

        static T Read<T>(string json) => (T) new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));

        static string Shell(string command, string input)
        {
            // Backslashes are doubled before quotes are escaped, so the whole command stays inside
            // one double-quoted bash -c argument.
            var start = new ProcessStartInfo("bash", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            using (var process = Process.Start(start))
            {
                // Stdin is always written and closed, even when empty, so a tool that reads it
                // sees end of input instead of waiting.
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                // Stderr is drained asynchronously while stdout is read, so neither pipe fills and
                // blocks the child; both outputs are returned together, letting errors show in the
                // result.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }
    }
}
