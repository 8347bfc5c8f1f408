/*
 * Calls the remote service's registration endpoints for one school on one site: register, verify,
 * revoke and MIS lookup. Each method first checks the properties it needs and throws a plain
 * Exception naming the first missing one. It then posts the school and site licences, plus any
 * method-specific fields, through Http.Post and returns its Response. ConnectionType is part of
 * every path except meta/mis, so it must be set before any call except FetchSchoolMis.
 */
using System;
using System.Collections.Specialized;

namespace DalbeRio.Repositories
{
    public class Register
    {
        public string ConnectionType { get; set; }
        public string SchoolLicence { get; set; }
        public string SiteLicence { get; set; }

        public Register(string connectionType, string schoolLicence, string siteLicence)
        {
            this.ConnectionType = connectionType;
            this.SchoolLicence = schoolLicence;
            this.SiteLicence = siteLicence;
        }

        public Register(string connectionType)
        {
            this.ConnectionType = connectionType;
        }

        public Register()
        {
        }

        /// <summary>
        /// The username and password go as plain form fields alongside the machine details that
        /// Http.Post adds.
        /// </summary>
        public Http.Response School(string username, string password )
        {
            CheckConnectionSet();
            CheckLicencesSet();

            string path = "register/" + ConnectionType;

            NameValueCollection postData = new NameValueCollection();
            postData.Set("school_licence", SchoolLicence);
            postData.Set("site_licence", SiteLicence);
            postData.Set("username", username);
            postData.Set("password", password);

            return Http.Post(path, postData);
        }

        public Http.Response SchoolVerify(System.Xml.XmlDocument schoolDetails)
        {
            CheckConnectionSet();
            CheckLicencesSet();

            string path = "verify/" + ConnectionType;

            NameValueCollection postData = new NameValueCollection();
            postData.Set("school_licence", SchoolLicence);
            postData.Set("site_licence", SiteLicence);
            // A null document or null InnerXml sends an empty school_details field rather than
            // leaving it out.
            if(schoolDetails != null && schoolDetails.InnerXml != null)
            {
                postData.Set("school_details", schoolDetails.InnerXml);
            } else {                
                postData.Set("school_details", "");
            }

            return Http.Post(path, postData);
        }

        public Http.Response RevokeSchool()
        {
            CheckConnectionSet();
            CheckLicencesSet();

            // For example, ConnectionType "x" gives the path register/x/revoke.
            string path = "register/" + ConnectionType + "/revoke";

            NameValueCollection postData = new NameValueCollection();
            postData.Set("school_licence", SchoolLicence);
            postData.Set("site_licence", SiteLicence);

            return Http.Post(path, postData);
        }

        /// <summary>
        /// Only the licences are checked, because the path "meta/mis" does not include
        /// ConnectionType.
        /// </summary>
        public Http.Response FetchSchoolMis()
        {
            CheckLicencesSet();

            string path = "meta/mis";

            NameValueCollection postData = new NameValueCollection()
            {
                { "school_licence", SchoolLicence },
                { "site_licence", SiteLicence }
            };

            return Http.Post(path, postData);
        }

        /// <summary>
        /// Only null is rejected; an empty string passes and yields a path ending in "/".
        /// </summary>
        private void CheckConnectionSet()
        {
            if (ConnectionType == null)
            {
                throw new Exception("Connection type not set");
            }
        }

        private void CheckLicencesSet()
        {
            // The school licence is checked first, so when both are missing the error names the
            // school licence.
            if (SchoolLicence == null)
            {
                throw new Exception("School Licence not set");
            }

            if (SiteLicence == null)
            {
                throw new Exception("Site Licence not set");
            }
        }
    }
}
