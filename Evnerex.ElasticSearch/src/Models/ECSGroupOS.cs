/*
 * The ECS "os" group nested under host, with family, full, name, platform and version settings.
 * ECSMessage fills platform from the detected OS family and full from the runtime's OS
 * description. The others stay blank and are therefore omitted.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupOS : ECSGroupBase
    {
        public ECSGroupOS() : base("os")
        {

        }

        public string Family
        {
            get => GetSetting("family");
            set => UpdateSetting("family", value);
        }

        public string Full
        {
            get => GetSetting("full");
            set => UpdateSetting("full", value);
        }

        public string Name
        {
            get => GetSetting("name");
            set => UpdateSetting("name", value);
        }

        public string Platform
        {
            get => GetSetting("platform");
            set => UpdateSetting("platform", value);
        }

        public string Version
        {
            get => GetSetting("version");
            set => UpdateSetting("version", value);
        }
    }
}
