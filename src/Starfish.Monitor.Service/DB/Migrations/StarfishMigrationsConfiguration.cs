/*
 * Turns on automatic Entity Framework migrations for StarfishDbContext, including changes that
 * drop data, with migration classes under DB\Migrations.
 */
using System.Data.Entity.Migrations;

namespace Starfish.Monitor.Service.DB.Migrations
{
    internal class StarfishMigrationsConfiguration : DbMigrationsConfiguration<StarfishDbContext>
    {
        public StarfishMigrationsConfiguration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
            MigrationsDirectory = "DB\\Migrations";
        }
    }
}
