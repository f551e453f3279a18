/*
 * The "ecs" group; it holds only the ECS version, which ECSMessage sets to "1.0.0".
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupECS : ECSGroupBase
    {
        public ECSGroupECS() : base("ecs")
        {

        }

        public string Version
        {
            get => GetSetting("version");
            set => UpdateSetting("version", value);
        }
    }
}
