/*
 * An open SQLite connection, as returned by ISQLiteFactory.CreateConnection.
 */
namespace Evrerel.SQLite
{
    public interface ISQLiteConnection
    {
    }
}
