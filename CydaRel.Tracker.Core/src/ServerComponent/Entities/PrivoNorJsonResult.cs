using System.Collections.Generic;

namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// The server's reply envelope: whether the call succeeded, its data, and any messages.
    /// </summary>
    public class PrivoNorJsonResult
    {
        public bool Success { get; set; }
        public object Data { get; set; }
        public List<ApiResponseMessage> ApiResponseMessages { get; set; }
    }
}
