namespace Starfish.Common.Probes.Url
{
    public class UrlMessage : ProbeMessage
    {
        public string Address { get; set; }
        public int ResponseCode { get; set; }
        public string Response { get; set; }
        /// <summary>
        /// Set when the address could not be reached.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
