/*
 * Supplies the current license and loads a new one from XML.
 */
using Starfish.Licensing;

namespace Starfish.Monitor.Service.Services.Licensing
{
    public interface ILicenseService
    {
        License GetLicense();
        LicenseResult Load(string licenseXml);
    }
}
