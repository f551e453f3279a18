/*
 * The ECS "host" group: architecture and hostname settings plus nested "os" and "user" groups
 * registered in the constructor, so the OS and User getters return those instances rather than
 * null.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupHost : ECSGroupBase
    {
        public ECSGroupHost() : base("host")
        {
            AddGroup(new ECSGroupOS());
            AddGroup(new ECSGroupUser());
        }

        public string Architecture
        {
            get => GetSetting("architecture");
            set => UpdateSetting("architecture", value);
        }

        public string Hostname
        {
            get => GetSetting("hostname");
            set => UpdateSetting("hostname", value);
        }

        public ECSGroupOS OS
        {
            get { return GetGroup("os") as ECSGroupOS; }
        }

        public ECSGroupUser User
        {
            get { return GetGroup("user") as ECSGroupUser; }
        }
    }
}
