namespace SelfUI.Models
{
    /// <summary>
    /// JSON body posted to the local biometric server.
    /// </summary>
    public class ServerRequestModel
    {
        public string Base64Captured { get; set; }
        public string DecupeCode { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Description { get; set; }
        public string Base64Logo { get; set; }
    }
}
