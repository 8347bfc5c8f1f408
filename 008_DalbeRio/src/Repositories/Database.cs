/*
 * Stores school records and key/value settings in a SQLite file under the machine-wide application
 * data folder, and answers lookups over them. Each method that touches SQLite opens its own
 * connection through ConnectToSqliteDatabase. That method also creates both tables if they are
 * missing and seeds two default settings, so any call works on a fresh machine without a separate
 * setup step. Most methods close the connection before returning, but getSchools hands back a live
 * reader instead. getSchoolsCount does not use SQLite directly: it goes through a context created
 * by the library database object.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using ApplicationDatabaseLibrary;
using ApplicationDatabaseLibrary.Repositories;
using System.Data.Common;

/*
 * SQLite class providing access to the database and encapsulating all
 * SQLite API calls.
 */
namespace DalbeRio.Repositories
{
    public class Database
    {
        /*
         * SQLite instance of database
         */
        private ApplicationDatabaseLibrary.Database NorvelorDatabase { get; set; } = new ApplicationDatabaseLibrary.Database();


        /**
         * Open the connection to database.
         */
        public SQLiteConnection ConnectToSqliteDatabase()
        {
            var dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // CreateDirectory returns the existing folder when it is already there, so repeated
            // connects don't fail here.
            var norvelorPath = Directory.CreateDirectory(dataDirectory + "\\Norvelor");
            // The path is joined with literal backslashes, so the file sits at
            // <CommonApplicationData>\Norvelor\database.db.
            var database = new SQLiteConnection("DataSource=" + dataDirectory + "\\Norvelor\\database.db;Version=3;New=True;Compress=True");
            // The connection must be open before the setup commands below can run.
            database.Open();

            DbCommand command = database.CreateCommand();
            // IF NOT EXISTS lets this run on every connect without error. The table has no primary
            // key or unique constraint, so duplicate ids or licence keys are accepted.
            command.CommandText = "CREATE TABLE IF NOT EXISTS schools(\r\n  id VARCHAR NOT NULL,\r\n  licence_key VARCHAR NOT NULL,\r\n  server VARCHAR,\r\n  database VARCHAR NOT NULL,\r\n  name VARCHAR NOT NULL,\r\n  la_code VARCHAR NOT NULL,\r\n  establishment_number VARCHAR NOT NULL,\r\n  phase_of_education VARCHAR NOT NULL,  \r\n  created_at DATETIME DEFAULT CURRENT_TIMESTAMP\r\n);";
            command.ExecuteNonQuery();
            DbCommand command2 = database.CreateCommand();
            command2.CommandText = "CREATE TABLE IF NOT EXISTS settings (\r\n  type VARCHAR NOT NULL,\r\n  value VARCHAR, \r\n  created_at DATETIME DEFAULT CURRENT_TIMESTAMP\r\n);";
            command2.ExecuteNonQuery();
            DbCommand command3 = database.CreateCommand();
            // Insert-if-absent: the outer SELECT yields a row only when no
            // use_default_proxy_settings row exists, so a stored value such as '0' is never
            // overwritten. Any value other than '0' keeps Http.Post and Proxy off the manual proxy
            // path.
            command3.CommandText = "INSERT INTO settings (type, value)\r\n  SELECT * FROM (SELECT 'use_default_proxy_settings', '1') AS tmp\r\n  WHERE NOT EXISTS (\r\n      SELECT type FROM settings WHERE type = 'use_default_proxy_settings'\r\n  ) LIMIT 1;";
            command3.ExecuteNonQuery();
            DbCommand command4 = database.CreateCommand();
            // Same insert-if-absent pattern, seeding service_bus only on first run.
            command4.CommandText = "INSERT INTO settings (type, value)\r\n  SELECT * FROM (SELECT 'service_bus', 'West Europe') AS tmp\r\n  WHERE NOT EXISTS (\r\n      SELECT type FROM settings WHERE type = 'service_bus'\r\n  ) LIMIT 1;";
            command4.ExecuteNonQuery();

            NorvelorDatabase = new ApplicationDatabaseLibrary.Database();


            // The caller owns this open connection and must close it.
            return database;
        }


        public void createDatabaseSchema()
        {
        }

        public void createSchool(
            string school_id,
            string name,
            string licence_key,
            string server,
            string database,
            string la_code,
            string establishment_number,
            string phase_of_education 
        )
        {
            var db = ConnectToSqliteDatabase();
            var statement = db.CreateCommand();
            statement.CommandText = "INSERT INTO schools (licence_key, server, database, name, la_code, establishment_number, phase_of_education, id) VALUES (@a,@b,@c,@f,@g,@h,@i,@j);";
            statement.Parameters.Add(new SQLiteParameter("@a", licence_key));
            statement.Parameters.Add(new SQLiteParameter("@b", server));
            statement.Parameters.Add(new SQLiteParameter("@c", database));
            statement.Parameters.Add(new SQLiteParameter("@f", name));
            statement.Parameters.Add(new SQLiteParameter("@g", la_code));
            statement.Parameters.Add(new SQLiteParameter("@h", establishment_number));
            statement.Parameters.Add(new SQLiteParameter("@i", phase_of_education));
            statement.Parameters.Add(new SQLiteParameter("@j", school_id));

            // Prints only the SQL text with its placeholders, not the bound values.
            System.Console.WriteLine(statement.CommandText);

            statement.ExecuteNonQuery();

            db.Close();
        }


        /// <summary>
        /// Returns an open reader over every school row. The caller must read it and then close it;
        /// until then the connection stays open. Heartbeat.writeHeartbeatPayload is one caller that
        /// does this.
        /// </summary>
        public SQLiteDataReader getSchools()
        {
            var db = ConnectToSqliteDatabase();
            var statement = db.CreateCommand();
            statement.CommandText = "SELECT * FROM schools";
            // Closing the reader closes its connection too.
            return statement.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
        }


        public int getSchoolsCount()
        {
            // The context is disposed when the using block ends, after the count has been read.
            using (NorvelorContext context = NorvelorDatabase.NorvelorContextFactory.Create())
            {
                SchoolRepository repository = new SchoolRepository(context);

                return repository.GetSchoolCount();
            }
        }


        /// <summary>
        /// Delete-then-insert acts as an upsert keyed by type and also removes any duplicate rows
        /// for that type. The two statements run without a transaction, so a failure between them
        /// leaves the setting absent, which getSetting reports as an empty string.
        /// </summary>
        public void updateSetting (string type, string value)
        {
            var db = ConnectToSqliteDatabase();

            var statement = db.CreateCommand();
            statement.CommandText = "DELETE FROM settings WHERE type = @a;";
            statement.Parameters.Add(new SQLiteParameter("@a", type));
            statement.ExecuteNonQuery();

            var statement2 = db.CreateCommand();
            statement2.CommandText = "INSERT INTO settings (type, value) VALUES (@a,@b);";
            statement2.Parameters.Add(new SQLiteParameter("@a", type));
            statement2.Parameters.Add(new SQLiteParameter("@b", value));
            statement2.ExecuteNonQuery();

            db.Close();
        }

        /// <summary>
        /// Returns an empty dictionary when no school matches. If several rows share the id, the
        /// last one read wins. Callers that index config["server"] on an empty result get a
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> getSchoolConfigDetails(string id)
        {
            var db = ConnectToSqliteDatabase();

            var statement = db.CreateCommand();
            statement.CommandText = "SELECT server,database,licence_key FROM schools WHERE id = @a;";
            statement.Parameters.Add(new SQLiteParameter("@a", id));
            SQLiteDataReader results = statement.ExecuteReader();
            Dictionary<string, string> result = new Dictionary<string, string>();
            while (results.Read())
            {
                // server is the one nullable column, so 'as string' turns a DBNull into null here.
                // The other two columns are NOT NULL and are read with GetString.
                result["server"] = results["server"] as string;
                result["database"] = results.GetString(results.GetOrdinal("database"));
                result["licence_key"] = results.GetString(results.GetOrdinal("licence_key"));
            }

            db.Close();

            return result;
        }

        /// <summary>
        /// Returns an empty string when no row exists or the stored value is NULL, because
        /// GetString throws on DBNull and the catch maps that to an empty string. Callers compare
        /// the result with literals such as "0", so an absent setting never matches.
        /// </summary>
        public string getSetting(string type)
        {
            var db = ConnectToSqliteDatabase();

            var statement = db.CreateCommand();
            // LIMIT 1 means the loop below runs at most once.
            statement.CommandText = "SELECT value FROM settings WHERE type = @a LIMIT 1;";
            statement.Parameters.Add(new SQLiteParameter("@a", type));

            SQLiteDataReader results = statement.ExecuteReader();

            string value = "";
            while (results.Read())
            {
                try
                {
                    value = results.GetString(results.GetOrdinal("value"));
                }
                catch (Exception e)
                {
                    value = "";
                }
            }

            db.Close();

            return value;
        }

        /// <summary>
        /// Removes every row with this id, and does nothing without error when none match.
        /// </summary>
        public void deleteSchool(string id)
        {
            var db = ConnectToSqliteDatabase();

            var statement = db.CreateCommand();
            statement.CommandText = "DELETE FROM schools WHERE id = @a;";
            statement.Parameters.Add(new SQLiteParameter("@a", id));
            statement.ExecuteNonQuery();

            db.Close();
        }


        /// <summary>
        /// Returns an empty string when no school has this key; if several do, the id of the last
        /// row read is returned.
        /// </summary>
        public string getSchoolIdByLicence(string key)
        {
            var db = ConnectToSqliteDatabase();

            var statement = db.CreateCommand();
            statement.CommandText = "SELECT id FROM schools WHERE licence_key = @a;";
            statement.Parameters.Add(new SQLiteParameter("@a", key));
            SQLiteDataReader results = statement.ExecuteReader();
            string i = "";
            while (results.Read())
            {
                i = results.GetString(results.GetOrdinal("id"));
            }
            db.Close();
            return i;
        }


        /// <summary>
        /// Returns an empty string when the id is unknown; with duplicate ids, the last row read
        /// wins.
        /// </summary>
        public string getLicenceBySchoolId(string id)
        {
            SQLiteConnection openConnection = ConnectToSqliteDatabase();

            var statement = openConnection.CreateCommand();
            statement.CommandText = "SELECT licence_key FROM schools WHERE id = @a;";
            statement.Parameters.Add(new SQLiteParameter("@a", id));
            SQLiteDataReader results = statement.ExecuteReader();
            string i = "";
            while (results.Read())
            {
                i = results.GetString(results.GetOrdinal("licence_key"));
            }
            openConnection.Close();
            return i;
        }
    }
}
