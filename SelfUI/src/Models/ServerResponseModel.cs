/*
 * A status flag with a captured image as a Base64 string.
 */
namespace SelfUI.Models
{
    public class ServerResponseModel
    {
        public bool Status { get; set; }
        public string Base64Captured { get; set; }
    }
}
