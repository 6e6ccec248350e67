/*
 * Generic API response with a success flag, an error message and an untyped result object.
 */
namespace melsafen.Model
{
    public class APIResult
    {
        public bool success { get; set; }
        public string errorMessage { get; set; }
        public object result { get; set; }
    }
}
