/*
 * Code-based Entity Framework 6 configuration that registers SQLite as both the ADO.NET provider
 * and the EF provider. The constructor binds each invariant name to its factory and supplies EF
 * provider services under the System.Data.SQLite name. It also installs a resolver that maps
 * SQLite connections straight to their factory.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace ApplicationDatabaseLibrary
{
    internal class SqliteConfiguration : DbConfiguration
    {
        public SqliteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);

            SetProviderServices("System.Data.SQLite", (DbProviderServices) SQLiteProviderFactory.Instance.GetService(typeof( DbProviderServices)));
            SetProviderFactoryResolver(new SQLiteFactoryResolver());
        }

        // The SQLite build that runs under Mono does not give its factory from the connection.
        private class SQLiteFactoryResolver : IDbProviderFactoryResolver
        {
            /// <summary>
            /// Connections of any other type fall back to the standard DbProviderFactories lookup.
            /// </summary>
            public DbProviderFactory ResolveProviderFactory(DbConnection connection) =>
                connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
