/*
 * The ECS "error" group. Its settings are filled only from a logged exception; with none set, the
 * group is empty and left out of the message.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupError : ECSGroupBase
    {
        public ECSGroupError() : base("error")
        {

        }

        public string Code
        {
            get => GetSetting("code");
            set => UpdateSetting("code", value);
        }

        public string message
        {
            get => GetSetting("message");
            set => UpdateSetting("message", value);
        }

        public string Stack_trace
        {
            get => GetSetting("stack_trace");
            set => UpdateSetting("stack_trace", value);
        }

        public string Type
        {
            get => GetSetting("type");
            set => UpdateSetting("type", value);
        }
    }
}
