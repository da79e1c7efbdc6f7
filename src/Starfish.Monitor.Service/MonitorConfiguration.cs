/*
 * Holds the monitor service's settings: the service description, folders derived from the service
 * name, and the certificate and database file paths under app data. It also holds the server
 * certificate once it has been loaded.
 */
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Starfish.Common;
using Starfish.Common.CommandLine;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service
{
    public class MonitorConfiguration
    {
        public MonitorConfiguration()
        {
            Description = new ServiceDescription(Assembly.GetEntryAssembly()?.Location, "Starfish.Monitor", "Starfish monitor service");
            Folders = new CommonFolders(Description.Name);

            ServerCertificateFile = Path.Combine(Folders.AppData, "Starfish.Monitor.pfx");
            DataBaseFile = Path.Combine(Folders.AppData, "Starfish.sdf");
        }

        public ServiceDescription Description { get; private set; }

        public CommonFolders Folders { get; private set; }

        public X509Certificate2 ServerCertificate { get; private set; }

        public void LoadServerCertificate()
        {
            // Each call replaces ServerCertificate. It throws if the file is missing or can't be
            // read. PersistKeySet keeps the imported private key in the key store.
            ServerCertificate = new X509Certificate2(ServerCertificateFile, "", X509KeyStorageFlags.PersistKeySet);
        }
        
        public DbConnection DataBaseConnection 
        {       
            // Each read creates a new, unopened connection, and the caller must dispose it.
            get { return new SqlCeConnection($"Data Source={DataBaseFile}"); }    
        }

        public string ServerCertificateFile { get; set; }

        public string DataBaseFile { get; set; }
    }
}
