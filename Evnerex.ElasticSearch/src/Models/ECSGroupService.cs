/*
 * The ECS "service" group. ECSMessage sets type, version and environment from the static
 * configuration, and id comes from a "deviceid" event property. Log4NetECSMessageBuilder reads
 * Type back to build the event dataset.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupService : ECSGroupBase
    {
        public ECSGroupService() : base("service")
        {

        }

        public string Id
        {
            get => GetSetting("id");
            set => UpdateSetting("id", value);
        }

        public string Type
        {
            get => GetSetting("type");
            set => UpdateSetting("type", value);
        }

        public string Version
        {
            get => GetSetting("version");
            set => UpdateSetting("version", value);
        }

        public string Environment
        {
            get => GetSetting("environment");
            set => UpdateSetting("environment", value);
        }
    }
}
