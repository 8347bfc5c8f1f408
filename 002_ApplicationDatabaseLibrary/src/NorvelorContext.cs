using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using ApplicationDatabaseLibrary.Models;

namespace ApplicationDatabaseLibrary
{
    public class NorvelorContext : DbContext
    {
        public NorvelorContext(string connectionString)
            : base(connectionString)
        {
        }
        
        /// <summary>
        /// Passing true leaves the connection owned by the context, so disposing the context also
        /// disposes the connection.
        /// </summary>
        public NorvelorContext(DbConnection connection) : base(connection, true)
        {
        }

        private void ObjectContextOnObjectMaterialized(object sender,
            ObjectMaterializedEventArgs objectMaterializedEventArgs)
        {
        }

        /// <summary>
        /// Each property maps to a table named by Entity Framework conventions.
        /// </summary>
        public DbSet<School> Schools { get; set; }
        public DbSet<Setting> Settings { get; set; }
    }
}
