/*
 * The ECS "process" group, holding the pid and thread id as strings.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupProcess : ECSGroupBase
    {
        public ECSGroupProcess() : base("process")
        {

        }

        public string ThreadID
        {
            // The dotted key is written as is. Elasticsearch reads dotted field names as object
            // paths, so this becomes process.thread.id.
            get => GetSetting("thread.id");
            set => UpdateSetting("thread.id", value);
        }

        public string PID
        {
            get => GetSetting("pid");
            set => UpdateSetting("pid", value);
        }
    }
}
