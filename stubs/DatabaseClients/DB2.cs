// Stand-in for IBM.Data.DB2: the Db2 client is not served here, so these classes
// hand on to the local MariaDB.
using DatabaseClients;
using MySql.Data.MySqlClient;

namespace IBM.Data.DB2
{
    public class DB2ConnectionStringBuilder : System.Data.Common.DbConnectionStringBuilder
    {
        public DB2ConnectionStringBuilder() { }
        public DB2ConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        public string UserID { get => Get("UserID"); set => this["UserID"] = value; }
        public string Password { get => Get("Password"); set => this["Password"] = value; }
        public string Server { get => Get("Server"); set => this["Server"] = value; }
        public string Database { get => Get("Database"); set => this["Database"] = value; }

        private string Get(string key) => TryGetValue(key, out object value) ? (string) value : "";
    }

    public class DB2Connection : HandOnConnection
    {
        public DB2Connection(string connectionString) : base(connectionString) { }

        protected override MySqlConnectionStringBuilder ToMySql(string connectionString)
        {
            var db2 = new DB2ConnectionStringBuilder(connectionString);
            // Only these four values reach MariaDB, so any other option in the Db2 connection
            // string is dropped, whereas the IBM client applies them.
            return new MySqlConnectionStringBuilder { UserID = db2.UserID, Password = db2.Password, Server = db2.Server, Database = db2.Database };
        }
    }
}
