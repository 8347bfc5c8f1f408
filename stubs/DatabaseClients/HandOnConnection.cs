// Stand-in shared by the IBM Db2 and Oracle client stand-ins: a connection that
// hands every call on to the local MariaDB through MySql.Data.
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace DatabaseClients
{
    public abstract class HandOnConnection : DbConnection
    {
        private string connectionString;
        private MySqlConnection inner = new MySqlConnection();

        protected HandOnConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>Turns the client's own connection string into a MySQL one.</summary>
        protected abstract MySqlConnectionStringBuilder ToMySql(string connectionString);

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; inner.ConnectionString = ToMySql(value ?? "").ConnectionString; }
        }

        public override string Database => inner.Database;
        public override string DataSource => inner.DataSource;
        public override string ServerVersion => inner.ServerVersion;
        public override ConnectionState State => inner.State;
        public override void Open() => inner.Open();
        public override void Close() => inner.Close();
        public override void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => inner.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
