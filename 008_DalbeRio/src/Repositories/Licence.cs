/*
 * Checks a licence key with the remote service by posting it to licence/<ConnectionType> through
 * Http.Post and returning the Response unchanged.
 */
using System;
using System.Collections.Specialized;

namespace DalbeRio.Repositories
{
    public class Licence
    {
        public string ConnectionType { get; set; }

        public Licence(string connectionType)
        {
            this.ConnectionType = connectionType;
        }

        public Licence()
        {
        }

        /// <summary>
        /// Throws a plain Exception when ConnectionType is null, as it is after the parameterless
        /// constructor; an empty string passes and gives the path "licence/".
        /// </summary>
        public Http.Response Validate(string licence)
        {
            if (ConnectionType == null)
            {
                throw new Exception("Connection type not set");
            }

            string path = "licence/" + ConnectionType;

            NameValueCollection postData = new NameValueCollection();
            postData.Set("licence_key", licence);
            var res = Http.Post(path, postData);

            return res;
        }
    }
}
