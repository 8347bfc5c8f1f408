/*
 * Builds NorvelorContext instances backed by SQLite, all pointing at one database file under the
 * machine-wide application data folder. Create reads ConnectionString afresh on each call, so the
 * file name comes from whatever DatabaseName holds at that moment.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace ApplicationDatabaseLibrary.Factories
{
    public class NorvelorContextFactory : IDbContextFactory<NorvelorContext>
    {
        public string ConnectionString
        {
            get
            {
                var applicationDataDirectory = 
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData
                    );

                // The database file sits under the machine-wide application data folder, in a
                // Norvelor subfolder, so every user account on the machine shares it.
                var databasePath = String.Format("{0}\\Norvelor\\{1}", applicationDataDirectory, DatabaseName);
                // Produces Data Source=<path>;New=True;Compress=True.
                return string.Format("Data Source={0};New={2};Compress={3}", databasePath, 3, "True", "True");
            }
        }

        public NorvelorContext Create()
        {
            // Each call creates a new connection, and the context takes ownership of it and
            // disposes it along with itself.
            var databaseConnection = new SQLiteConnection(
                ConnectionString
            );

            return new NorvelorContext(
                databaseConnection
            );
        }
        
        private string DatabaseName = "database.db";

        /// <summary>
        /// Calls to this method compile in only when DEBUG is defined, and it swaps the file name
        /// that ConnectionString uses.
        /// </summary>
        [Conditional("DEBUG")]
        private void UseDevelopmentDatabase()
        {
            DatabaseName = "dev_database.db";
        }
    }
}
