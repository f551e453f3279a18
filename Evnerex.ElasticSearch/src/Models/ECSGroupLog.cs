/*
 * The ECS "log" group, holding the logger name and level copied from each log4net event by
 * Log4NetECSMessageBuilder.
 */
namespace Evnerex.ElasticSearch.Models
{
    public class ECSGroupLog : ECSGroupBase
    {
        public ECSGroupLog() : base("log")
        {

        }

        public string Level
        {
            get => GetSetting("level");
            set => UpdateSetting("level", value);
        }

        public string Logger
        {
            get => GetSetting("logger");
            set => UpdateSetting("logger", value);
        }
    }
}
