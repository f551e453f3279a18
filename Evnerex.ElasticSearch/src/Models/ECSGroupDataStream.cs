/*
 * The ECS "data_stream" group with type, namespace and dataset settings; any that are unset or
 * blank are left out of the JSON.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupDataStream : ECSGroupBase
    {
        public ECSGroupDataStream() : base("data_stream")
        {

        }

        public string Type
        {
            get => GetSetting("type");
            set => UpdateSetting("type", value);
        }

        public string Namespace
        {
            get => GetSetting("namespace");
            set => UpdateSetting("namespace", value);
        }

        public string Dataset
        {
            get => GetSetting("dataset");
            set => UpdateSetting("dataset", value);
        }
    }
}
