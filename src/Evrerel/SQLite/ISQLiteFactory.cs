/*
 * Opens SQLite connections; DateTime stored as ticks is off by default.
 */
namespace Evrerel.SQLite
{
    public interface ISQLiteFactory
    {
        ISQLiteConnection CreateConnection(string databasePath, bool storeDateTimeAsTicks = false);
    }
}
