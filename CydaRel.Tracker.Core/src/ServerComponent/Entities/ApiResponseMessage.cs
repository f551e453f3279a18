namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// A message the server adds to its reply, such as why a request was turned down.
    /// </summary>
    public class ApiResponseMessage
    {
        public string Message { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
