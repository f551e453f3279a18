/*
 * The ECS "client" group: address, domain and MAC as plain settings, plus a nested "user" group
 * and an "ip" list that the constructor registers.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupClient : ECSGroupBase
    {
        public ECSGroupClient() : base("client")
        {
            AddGroup(new ECSGroupUser());
            AddGroup(new ECSGroupList("ip"));
        }

        public string Address
        {
            get => GetSetting("address");
            set => UpdateSetting("address", value);
        }

        public string Domain
        {
            get => GetSetting("domain");
            set => UpdateSetting("domain", value);
        }

        public ECSGroupList Ip
        {
            get
            {
                // Not null here, because the constructor registers "ip"; the parent writes it as a
                // JSON array.
                return GetGroup("ip") as ECSGroupList;
            }
        }

        public string Mac
        {
            get => GetSetting("mac");
            set => UpdateSetting("mac", value);
        }

        public ECSGroupUser User
        {
            get
            {
                // This user group is a separate instance from ECSMessage's top-level user and from
                // the host's user.
                return GetGroup("user") as ECSGroupUser;
            }
        }
    }
}
