/*
 * Gives derived repositories one shared context, which the caller supplies and keeps responsible
 * for disposing.
 */
namespace ApplicationDatabaseLibrary.Repositories
{
    public abstract class BaseRepository
    {
        protected NorvelorContext NorvelorContext { get; }

        public BaseRepository(NorvelorContext norvelorContext)
        {
            this.NorvelorContext = norvelorContext;
        }
    }
}
