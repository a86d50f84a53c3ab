// Stands in for the maker's service contract types (not on any registry): the reply a command handler gives back
// to the settings app's service.
namespace Evritra.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        Sync,
        Async,
    }

    public class Response
    {
        public int ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public string Payload { get; set; }
        public ResponseType Type { get; set; }
    }
}
