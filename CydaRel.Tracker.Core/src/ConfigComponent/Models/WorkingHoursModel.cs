using System;
using System.Text;
using Newtonsoft.Json;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// Working Hours
    /// </summary>
    public class WorkingHoursModel
    {
        public int DayOfWeekEnum { get; set; }

        /// <summary>
        /// UTC Work Start timespan
        /// </summary>
        public TimeSpan? WorkStartTime { get; set; }

        /// <summary>
        /// UTC Work End timespan
        /// </summary>
        public TimeSpan? WorkEndTime { get; set; }

        /// <summary>
        /// UTC Time Zone Offset
        /// </summary>
        public int TimeZoneOffset { get; set; }

        /// <summary>
        /// UTC Time Zone ShortName
        /// </summary>
        public string TimeZoneShortName { get; set; }

        /// <summary>
        /// Converted local work start time.
        /// </summary>
        [JsonIgnore]
        public TimeSpan? WorkStartLocalTime
        {
            get
            {
                // TimeZoneOffset is in minutes and is added to the UTC start, then wrapped once
                // into 0 to 24 hours. For example, 02:00 UTC with offset -300 gives -03:00, which
                // becomes 21:00. A null start stays null.
                TimeSpan? result = WorkStartTime?.Add(TimeSpan.FromMinutes(TimeZoneOffset));
                //If becomes less than zero, add 1 days
                if (result != null && result < TimeSpan.Zero)
                {
                    result = result.Value.Add(TimeSpan.FromDays(1));
                }
                else if (result != null && result >= TimeSpan.FromDays(1))
                {
                    result = result.Value.Add(TimeSpan.FromDays(-1));
                }

                return result;
            }
        }

        [JsonIgnore]
        public TimeSpan? WorkEndLocalTime
        {
            get
            {
                // This uses the same minute offset and single wrap as the start, so both ends sit
                // on one local clock.
                var result = WorkEndTime?.Add(TimeSpan.FromMinutes(TimeZoneOffset));
                //If becomes less than zero, add 1 days
                if (result != null && result < TimeSpan.Zero)
                {
                    result = result.Value.Add(TimeSpan.FromDays(1));
                }
                else if (result != null && result >= TimeSpan.FromDays(1))
                {
                    result = result.Value.Add(TimeSpan.FromDays(-1));
                }

                return result;
            }
        }



        /// <summary>
        /// ActualDateTime of Work Start local Time
        /// </summary>
        [JsonIgnore]
        public ApplicationDateTimeEntity WorkStartActualLocalTime
        {
            get
            {
                // This is null when there is no start time or no reference date.
                return WorkStartLocalTime == null ? null : ReferenceDataDateEntity?.AddTimeSpan(WorkStartLocalTime.Value);
            }
        }

        /// <summary>
        /// ActualDateTime of Work End local Time
        /// </summary>
        [JsonIgnore]
        public ApplicationDateTimeEntity WorkEndActualLocalTime
        {
            get
            {
                // When the local start is not earlier than the local end, the shift crosses
                // midnight and the end moves to the next day; for example, 22:00 to 06:00 ends on
                // the following date. Equal times give a 24-hour span, and a null start also
                // compares false and adds a day.
                return WorkEndLocalTime == null ? null :
                  ((WorkStartLocalTime < WorkEndLocalTime) ? ReferenceDataDateEntity?.AddTimeSpan(WorkEndLocalTime.Value) :
                  ReferenceDataDateEntity?.AddTimeSpan(WorkEndLocalTime.Value).AddDays(1));
            }
        }
        [JsonIgnore]
        public ApplicationDateTimeEntity ReferenceDataDateEntity { get; set; }

        /// <summary>
        /// Min Working Hours
        /// </summary>
        public int MinWorkingHours { get; set; }

        /// <summary>
        /// Must work working hours
        /// </summary>
        public bool HaveFlexibleWorkingHours { get; set; }

        /// <summary>
        /// Translates to Calendar Applies.
        /// </summary>
        public bool IsWorkingDay { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine($"DayOfWeekEnum = {DayOfWeekEnum}");
            stringBuilder.AppendLine($"WorkStartTime = {WorkStartTime}");
            stringBuilder.AppendLine($"WorkEndTime = {WorkEndTime}");
            stringBuilder.AppendLine($"TimeZoneOffset = {TimeZoneOffset}");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only the day, the UTC times and the offset are copied. The reference date, short name,
        /// minimum hours and flags start at their defaults.
        /// </summary>
        public WorkingHoursModel Clone()
        {
            return new WorkingHoursModel
            {
                DayOfWeekEnum = DayOfWeekEnum,
                WorkStartTime = WorkStartTime,
                WorkEndTime = WorkEndTime,
                TimeZoneOffset = TimeZoneOffset
            };
        }
    }
}
