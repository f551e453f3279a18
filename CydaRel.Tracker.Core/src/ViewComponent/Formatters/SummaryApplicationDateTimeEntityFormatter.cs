using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// The clock time of a summary row's start or end (an ApplicationDateTimeEntity, or a DateTime), as
    /// hours and minutes. A row still running has no end and shows "-".
    /// </summary>
    public class SummaryApplicationDateTimeEntityFormatter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            switch (value)
            {
                case ApplicationDateTimeEntity applicationDateTimeEntity:
                    return applicationDateTimeEntity.RunningDateTime.ToString("hh:mm tt");
                case DateTime dateTime:
                    return dateTime.ToString("hh:mm tt");
                default:
                    return "-";
            }
        }
    }
}
