/*
 * Copies the per-event data of a log4net LoggingEvent into an ECSMessage that already holds the
 * static fields. Logger, level, rendered message and thread name are copied on every call. The
 * properties "pid", "userid", "deviceid", "siteurl" and "companyid" fill process, user, service
 * and organization fields only when present. Exception details go to the error group.
 */
using System;
using log4net.Core;
using Evnerex.ElasticSearch.Models;

namespace Evnerex.ElasticSearch.Utils
{
    public class Log4NetECSMessageBuilder
    {
        public static void PopulateECSMessage(LoggingEvent Evt, ECSMessage ECS)
        {
            ECS.Log.Logger = Evt.LoggerName;
            ECS.Log.Level = Evt.Level.ToString();

            ECS.Message = Evt.RenderedMessage;

            ECS.Process.ThreadID = Evt.ThreadName;
            if (Evt.Properties != null && Evt.Properties.Contains("pid"))
            {
                ECS.Process.PID = Evt.Properties["pid"].ToString();
            }

            if (Evt.Properties != null && Evt.Properties.Contains("userid"))
            {
                ECS.User.Id = Evt.Properties["userid"].ToString();
            }

            if (Evt.Properties != null && Evt.Properties.Contains("deviceid"))
            {
                ECS.Service.Id = Evt.Properties["deviceid"].ToString();
            }

            if (Evt.Properties != null && Evt.Properties.Contains("siteurl"))
            {
                ECS.Organization.Name = Evt.Properties["siteurl"].ToString();
            }

            if (Evt.Properties != null && Evt.Properties.Contains("companyid"))
            {
                ECS.Organization.Id = Evt.Properties["companyid"].ToString();
            }

            // Reads the Service.Type set by the ECSMessage constructor, so AppName "Shop" yields
            // "Shop.Logs".
            ECS.Event.Dataset = ECS.Service.Type + ".Logs";

            // Only events at exactly the Error level copy an exception; an exception logged at
            // Warn or Fatal leaves the error group empty.
            if (Evt.Level == Level.Error && Evt.ExceptionObject != null)
            {
                // fill error fields
                if (ECS.Error != null)
                {
                    ECS.Error.Stack_trace = Evt.ExceptionObject.StackTrace;
                    ECS.Error.message = Evt.ExceptionObject.Message;
                    ECS.Error.Type = Evt.ExceptionObject.GetType().Name;
                }
            }
        }
    }
}
