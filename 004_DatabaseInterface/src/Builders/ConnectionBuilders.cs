/*
 * Four provider-specific builders (MySQL, IBM DB2, Oracle, SQL Server) share one interface and
 * turn a user id, password, server and database into an ADO.NET connection. The four-argument
 * constructor or SetConnectionDetails stores a provider-specific connection string builder in
 * ConnectionStringBuilder, and BuildConnection then makes a new, unopened connection from its
 * ConnectionString on every call. IsConnectionValid builds a throwaway connection, opens it, and
 * disposes it. It either returns true or throws SqlConnectionException carrying only the driver's
 * message.
 */
using System.Data.Common;
using System;
using DatabaseInterface.Exceptions;
using MySql.Data.MySqlClient;
using IBM.Data.DB2;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;

namespace DatabaseInterface.Builders {
    /// <summary>
    /// Callers get an unopened DbConnection and are responsible for opening and disposing it.
    /// </summary>
    public interface IConnectionBuilder {
        System.Data.Common.DbConnectionStringBuilder ConnectionStringBuilder { get; set; }
        DbConnection BuildConnection();
    }

    public class MySqlConnectionBuilder : IConnectionBuilder {

        public System.Data.Common.DbConnectionStringBuilder ConnectionStringBuilder { get; set; }

        /// <summary>
        /// The typed MySqlConnectionStringBuilder is stored under its DbConnectionStringBuilder
        /// base type. Later changes through the property must use string keys or a cast.
        /// </summary>
        public void SetConnectionDetails(string userId, string password, string server, string database) {
            var mySqlConnectionStringBuilder = new MySqlConnectionStringBuilder();
            mySqlConnectionStringBuilder.UserID = userId;
            mySqlConnectionStringBuilder.Password = password;
            mySqlConnectionStringBuilder.Server = server;
            mySqlConnectionStringBuilder.Database = database;
            ConnectionStringBuilder = mySqlConnectionStringBuilder;
        }

        /// <summary>
        /// This leaves ConnectionStringBuilder null, so SetConnectionDetails must run or the
        /// property must be assigned before BuildConnection. Otherwise BuildConnection throws
        /// NullReferenceException.
        /// </summary>
        public MySqlConnectionBuilder() {
        }

        public MySqlConnectionBuilder(string userId, string password, string server, string database) {
            SetConnectionDetails(userId, password, server, database);
        }

        public DbConnection BuildConnection() {
            return new MySqlConnection(ConnectionStringBuilder.ConnectionString);
        }

        /// <summary>
        /// This method never returns false: a failed Open is rethrown as SqlConnectionException
        /// with the original exception dropped. BuildConnection sits outside the try, so its own
        /// failures are not wrapped.
        /// </summary>
        public bool IsConnectionValid() {
            using (DbConnection connection = BuildConnection()) {
                try {
                    connection.Open();
                    return true;
                } catch (Exception e) {
                    throw new SqlConnectionException(e.Message);
                }
            }
        }

    }

    public class IBMDb2ConnectionBuilder : IConnectionBuilder {
        public System.Data.Common.DbConnectionStringBuilder ConnectionStringBuilder { get; set; }

        /// <summary>
        /// This sets the same four fields as the MySQL builder, using the DB2 provider's connection
        /// string builder.
        /// </summary>
        public void SetConnectionDetails(string userId, string password, string server, string database) {
            var iBMDb2ConnectionStringBuilder = new DB2ConnectionStringBuilder();
            iBMDb2ConnectionStringBuilder.UserID = userId;
            iBMDb2ConnectionStringBuilder.Password = password;
            iBMDb2ConnectionStringBuilder.Server = server;
            iBMDb2ConnectionStringBuilder.Database = database;
            ConnectionStringBuilder = iBMDb2ConnectionStringBuilder;
        }

        public IBMDb2ConnectionBuilder() {
        }

        public IBMDb2ConnectionBuilder(string userId, string password, string server, string database) {
            SetConnectionDetails(userId, password, server, database);
        }

        public DbConnection BuildConnection() {
            return new DB2Connection(ConnectionStringBuilder.ConnectionString);
        }

        public bool IsConnectionValid() {
            using (DbConnection connection = BuildConnection())
            {
                try
                {
                    connection.Open();
                    return true;
                }
                catch (Exception e)
                {
                    throw new SqlConnectionException(e.Message);
                }
            }
        }
    }

    public class OracleConnectionBuilder : IConnectionBuilder
    {
        public DbConnectionStringBuilder ConnectionStringBuilder { get; set; }

        public void SetConnectionDetails(string userId, string password, string server, string database)
        {
            OracleConnectionStringBuilder connectionStringBuilder = new OracleConnectionStringBuilder();
            connectionStringBuilder.UserID = userId;
            connectionStringBuilder.Password = password;

            // Oracle has no separate database field, so server and database are joined in Easy
            // Connect form. For example, server "dbhost:1521" and database "ORCL" give
            // "dbhost:1521/ORCL".
            connectionStringBuilder.DataSource = server + "/" + database;
            ConnectionStringBuilder = connectionStringBuilder;
        }

        public OracleConnectionBuilder()
        {
        }

        public OracleConnectionBuilder(string userId, string password, string server, string database)
        {
            SetConnectionDetails(userId, password, server, database);
        }

        public DbConnection BuildConnection()
        {
            return new OracleConnection(ConnectionStringBuilder.ConnectionString);
        }

        public bool IsConnectionValid() {
            using (DbConnection connection = BuildConnection()) {
                try {
                    connection.Open();
                    return true;
                } catch (Exception e) {
                    throw new SqlConnectionException(e.Message);
                }
            }
        }
    }

    public class SqlConnectionBuilder : IConnectionBuilder {
        public DbConnectionStringBuilder ConnectionStringBuilder { get; set; }

        public void SetConnectionDetails(string userId, string password, string server, string database) {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.UserID = userId;
            builder.Password = password;
            // SQL Server names the server DataSource and the database InitialCatalog.
            builder.DataSource = server;
            builder.InitialCatalog = database;
            ConnectionStringBuilder = builder;
        }

        public SqlConnectionBuilder() {
        }

        public SqlConnectionBuilder(string userId, string password, string server, string database) {
            SetConnectionDetails(userId, password, server, database);
        }

        public DbConnection BuildConnection() {
            return new SqlConnection(ConnectionStringBuilder.ConnectionString);
        }

        public bool IsConnectionValid() {
            using (DbConnection connection = BuildConnection()) {
                try {
                    connection.Open();
                    return true;
                } catch (Exception e) {
                    throw new SqlConnectionException(e.Message);
                }
            }
        }
    }
}
