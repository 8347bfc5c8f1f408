// Stand-in for Oracle.ManagedDataAccess.Client: the Oracle client is not served
// here, so these classes hand on to the local MariaDB. The data source is "server/database".
using DatabaseClients;
using MySql.Data.MySqlClient;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnectionStringBuilder : System.Data.Common.DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder() { }
        public OracleConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        public string UserID { get => Get("User Id"); set => this["User Id"] = value; }
        public string Password { get => Get("Password"); set => this["Password"] = value; }
        public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }

        private string Get(string key) => TryGetValue(key, out object value) ? (string) value : "";
    }

    public class OracleConnection : HandOnConnection
    {
        public OracleConnection(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Unlike the Oracle client, this stub connects through MySql.Data: Data Source "db1/plans"
        /// gives server db1 and database plans, and a source with no slash gives no database.
        /// </summary>
        protected override MySqlConnectionStringBuilder ToMySql(string connectionString)
        {
            var oracle = new OracleConnectionStringBuilder(connectionString);
            var source = oracle.DataSource.Split(new[] { '/' }, 2);
            return new MySqlConnectionStringBuilder
            {
                UserID = oracle.UserID, Password = oracle.Password, Server = source[0],
                Database = source.Length > 1 ? source[1] : ""
            };
        }
    }
}
