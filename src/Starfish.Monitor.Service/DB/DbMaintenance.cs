/*
 * Housekeeping operations on a StarfishDbContext. Each one logs a message, changes data and then
 * saves everything in a single SaveChanges call.
 */
using log4net;
using Starfish.Common.Infrastructure;


namespace Starfish.Monitor.Service.DB
{
    internal class DbMaintenance
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (DbMaintenance));

        public static void RemoveUnusedLabels(StarfishDbContext context)
        {
            _log.Info("Removing unused labels...");
            context.LabelRepository.RemoveUnused();
            context.SaveChanges();
        }

        public static void SetAllArmsToDisconnected(StarfishDbContext context)
        {
            _log.Info("Updating Arms as not connected...");
            foreach (var arm in context.Arms)
            {
                arm.IsConnected = false;
                // A disconnect time is stamped only when none is recorded or the last disconnect
                // is older than the last connect. An arm already recorded as disconnected
                // therefore keeps its earlier time.
                if (!arm.LastDisconnected.HasValue ||
                    (arm.LastDisconnected.HasValue && arm.LastDisconnected.Value < arm.LastConnected))
                {
                    arm.LastDisconnected = Clock.UtcNow;
                }
            }

            context.SaveChanges();
        }
    }
}
