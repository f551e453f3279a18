using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// A moment as the tracker keeps it: the date and time, its calendar date, and whether the
    /// value was given by the server. Entities order by RunningDateTime.
    /// </summary>
    public class ApplicationDateTimeEntity : IComparable<ApplicationDateTimeEntity>, IComparable
    {
        public ApplicationDateTimeEntity()
        {
        }

        /// <summary>
        /// A moment taken on this client; its date is the calendar date of runningDateTime.
        /// </summary>
        public ApplicationDateTimeEntity(DateTime runningDateTime)
            : this(runningDateTime, runningDateTime.Date, false)
        {
        }

        public ApplicationDateTimeEntity(DateTime runningDateTime, DateTime runningDate, bool isTheTimeSpecifiedFromServer)
        {
            RunningDateTime = runningDateTime;
            RunningDate = runningDate;
            IsTheTimeSpecifiedFromServer = isTheTimeSpecifiedFromServer;
        }

        public DateTime RunningDateTime { get; set; }

        public DateTime RunningDate { get; set; }

        public bool IsTheTimeSpecifiedFromServer { get; set; }

        /// <summary>
        /// A new entity moved by ts, with the same origin flag.
        /// </summary>
        public ApplicationDateTimeEntity AddTimeSpan(TimeSpan ts)
        {
            var moved = RunningDateTime.Add(ts);
            return new ApplicationDateTimeEntity(moved, moved.Date, IsTheTimeSpecifiedFromServer);
        }

        public ApplicationDateTimeEntity AddDays(double d)
        {
            return AddTimeSpan(TimeSpan.FromDays(d));
        }

        public int CompareTo(ApplicationDateTimeEntity other)
        {
            return other == null ? 1 : RunningDateTime.CompareTo(other.RunningDateTime);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as ApplicationDateTimeEntity);
        }

        public override string ToString()
        {
            return $"{RunningDateTime:O} (date {RunningDate:yyyy-MM-dd}, from server {IsTheTimeSpecifiedFromServer})";
        }
    }
}
