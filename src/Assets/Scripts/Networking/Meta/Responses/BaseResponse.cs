using Assets.Scripts.Networking.Meta.Types;
using Newtonsoft.Json;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// What every meta server reply carries: its status and, on failure, an error text.
    /// </summary>
    public class BaseResponse
    {
        public StatusCodeType StatusCode { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// The server accepted the request (StatusCode Ok).
        /// </summary>
        [JsonIgnore]
        public bool IsOk
        {
            get { return StatusCode == StatusCodeType.Ok; }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
