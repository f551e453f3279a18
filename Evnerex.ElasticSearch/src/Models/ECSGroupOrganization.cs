/*
 * The ECS "organization" group; its id and name come from the "companyid" and "siteurl" event
 * properties when those are present.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupOrganization : ECSGroupBase
    {
        public ECSGroupOrganization() : base("organization")
        {

        }

        public string Id
        {
            get => GetSetting("id");
            set => UpdateSetting("id", value);
        }

        public string Name
        {
            get => GetSetting("name");
            set => UpdateSetting("name", value);
        }
    }
}
