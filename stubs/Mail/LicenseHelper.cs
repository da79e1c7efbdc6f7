// Stand-in for Mail.dll's licence check (Limilabs.Mail.Licensing). This stand-in carries no licence,
// so the check never passes: GetLicenseStatus never answers ValidForAll.
namespace Limilabs.Mail.Licensing
{
    public enum LicenseStatus
    {
        NoLicense,
        ValidForAll
    }

    public static class LicenseHelper
    {
        public static LicenseStatus GetLicenseStatus()
        {
            return LicenseStatus.NoLicense;
        }
    }
}
