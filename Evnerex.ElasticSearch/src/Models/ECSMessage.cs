/*
 * The root ECS document for one log event: a group with an empty name, so it serializes as a bare
 * JSON object. Each constructor first registers all child groups, then fills the fixed fields:
 * timestamp, ECS version and data stream type. With a static configuration it also fills the host,
 * client, OS and service details that every message shares. Log4NetECSMessageBuilder then adds the
 * per-event fields, and ECSBulkMessage calls ToString to produce the document line.
 */
using System;
using System.Globalization;

namespace Evnerex.ElasticSearch.Models
{
    public class ECSMessage : ECSGroupBase
    {
        DateTime _timestamp;

        public ECSMessage(DateTime TimeStamp) : base("")
        {
            // Must run before any group property is used, because the getters look groups up by
            // name and return null for any group not registered.
            AddGroups();

            Timestamp = TimeStamp;
            ECS.Version = "1.0.0";
            var datastream = DataStream;
            datastream.Type = "logs";
            // Without a static configuration, the dataset is the fixed value "applogs" and no
            // namespace is set.
            datastream.Dataset = "applogs";
        }

        public ECSMessage(DateTime MsgTimeStamp, ECSMessageStaticConfiguration StaticConfig) : base("")
        {
            AddGroups();

            Timestamp = MsgTimeStamp;
            ECS.Version = "1.0.0";     

            var datastream = DataStream;
            datastream.Type = "logs";
            // AppName "Shop" gives dataset "Shop_logs"; the service environment becomes the
            // namespace.
            datastream.Dataset = StaticConfig.AppName + "_logs";
            datastream.Namespace = StaticConfig.ServiceEnvironment;

            var host = Host;
            host.Architecture = StaticConfig.Architecture;
            host.Hostname = StaticConfig.MachineName;
            host.User.Domain = StaticConfig.UserDomain;

            var client = Client;
            // Requires a configuration on which InitWithDefault has run; until then IPAddresses is
            // null and AddItems throws.
            client.Ip.AddItems(StaticConfig.IPAddresses);
            client.Domain = StaticConfig.HostName;
            client.User.Name = StaticConfig.UserName;

            var os = host.OS;
            os.Platform = StaticConfig.OSPlatform;
            os.Full = StaticConfig.OSName;

            // Log4NetECSMessageBuilder later reads Service.Type to build event.dataset, so
            // Service.Type has to be set here first.
            Service.Type = StaticConfig.AppName;
            Service.Version = StaticConfig.AppVersion;
            Service.Environment = StaticConfig.ServiceEnvironment;
        }

        /// <summary>
        /// Every group is added here; a group left empty (Error on events without an exception) is
        /// left out of the output.
        /// </summary>
        private void AddGroups()
        {
            AddGroup(new ECSGroupError());
            AddGroup(new ECSGroupClient());
            AddGroup(new ECSGroupUser());
            AddGroup(new ECSGroupDataStream());
            AddGroup(new ECSGroupEvent());
            AddGroup(new ECSGroupHost());
            AddGroup(new ECSGroupService());
            AddGroup(new ECSGroupECS());
            AddGroup(new ECSGroupLog());
            AddGroup(new ECSGroupProcess());
            AddGroup(new ECSGroupOrganization());
        }

        public DateTime Timestamp
        {
            get => _timestamp;
            set
            {
                _timestamp = value;
                // Kept both as the DateTime and as the "@timestamp" setting, in round-trip "o"
                // format with invariant culture, so fractional seconds are preserved.
                UpdateSetting("@timestamp", value.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        public string Message
        {
            get => GetSetting("message");
            set => UpdateSetting("message", value);
        }

        public ECSGroupClient Client
        {
            get { return GetGroup("client") as ECSGroupClient; }
        }

        public ECSGroupUser User
        {
            get { return GetGroup("user") as ECSGroupUser; }
        }

        public ECSGroupDataStream DataStream
        {
            get { return GetGroup("data_stream") as ECSGroupDataStream; }
        }

        public ECSGroupEvent Event
        {
            get { return GetGroup("event") as ECSGroupEvent; }
        }

        public ECSGroupHost Host
        {
            get { return GetGroup("host") as ECSGroupHost; }
        }

        public ECSGroupError Error
        {
            get { return GetGroup("error") as ECSGroupError; }
        }

        public ECSGroupService Service
        {
            get { return GetGroup("service") as ECSGroupService; }
        }

        public ECSGroupECS ECS
        {
            get { return GetGroup("ecs") as ECSGroupECS; }
        }

        public ECSGroupLog Log
        {
            get { return GetGroup("log") as ECSGroupLog; }
        }

        public ECSGroupProcess Process
        {
            get { return GetGroup("process") as ECSGroupProcess; }
        }

        public ECSGroupOrganization Organization
        {
            get { return GetGroup("organization") as ECSGroupOrganization; }
        }
    }
}
