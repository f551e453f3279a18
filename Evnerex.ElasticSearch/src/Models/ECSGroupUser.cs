/*
 * The ECS "user" group with id, name and domain. Separate instances sit at the message's top
 * level, under client and under host, and each is filled from a different source.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupUser : ECSGroupBase
    {
        public ECSGroupUser() : base("user")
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

        public string Domain
        {
            get => GetSetting("domain");
            set => UpdateSetting("domain", value);
        }
    }
}
