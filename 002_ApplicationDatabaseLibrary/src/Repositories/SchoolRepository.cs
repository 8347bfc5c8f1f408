/*
 * Read-only queries over Schools, all run on the context passed in.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationDatabaseLibrary.Models;

namespace ApplicationDatabaseLibrary.Repositories
{
    public class SchoolRepository : BaseRepository
    {
        public SchoolRepository(NorvelorContext norvelorContext) : base(norvelorContext)
        {
        }

        /// <summary>
        /// Returns the DbSet itself, so the query runs only when enumerated and needs the context
        /// not yet disposed.
        /// </summary>
        public IEnumerable<School> FindAllSchools()
        {
            return NorvelorContext.Schools;
        }

        public School FindSchoolById(string id)
        {
            return NorvelorContext.Schools.Find(id);
        }

        public int GetSchoolCount()
        {
            // Counts in memory after loading every school row.
            return FindAllSchools().ToList().Count();
        }
    }
}
