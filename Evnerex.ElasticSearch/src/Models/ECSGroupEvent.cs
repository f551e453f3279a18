/*
 * The ECS "event" group with action, category, dataset, kind and type settings, each stored under
 * its lowercase ECS key. Of these, Log4NetECSMessageBuilder sets only dataset, to the service type
 * plus ".Logs".
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupEvent : ECSGroupBase
    {
        public ECSGroupEvent() : base("event")
        {

        }

        public string Action
        {
            get => GetSetting("action");
            set => UpdateSetting("action", value);
        }

        public string Category
        {
            get => GetSetting("category");
            set => UpdateSetting("category", value);
        }

        public string Dataset
        {
            get => GetSetting("dataset");
            set => UpdateSetting("dataset", value);
        }

        public string Kind
        {
            get => GetSetting("kind");
            set => UpdateSetting("kind", value);
        }

        public string Type
        {
            get => GetSetting("type");
            set => UpdateSetting("type", value);
        }
    }
}
