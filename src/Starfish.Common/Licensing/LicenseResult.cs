namespace Starfish.Licensing
{
    /// <summary>
    /// The outcome of a licence check: the licence when valid, else why not.
    /// </summary>
    public class LicenseResult
    {
        public bool IsValid { get; private set; }
        public License License { get; private set; }
        public string Message { get; private set; }

        public static LicenseResult Valid(License license) => new LicenseResult { IsValid = true, License = license, Message = "" };

        public static LicenseResult Invalid(string message) => new LicenseResult { Message = message };
    }
}
