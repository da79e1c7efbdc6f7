/*
 * Supplies StarfishDbContext instances to code that needs database access.
 */
namespace Starfish.Monitor.Service.DB
{
    public interface IContextFactory
    {
        StarfishDbContext GetContext();
    }
}
