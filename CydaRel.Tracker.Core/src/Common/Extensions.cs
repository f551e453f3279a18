using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.Common
{
    public static class Extensions
    {
        /// <summary>
        /// DateTime.Parse uses the current culture. It throws on null or on text it cannot parse.
        /// </summary>
        public static ApplicationDateTimeEntity ToDateEntity(this string stringinput)
        {
            // The string is parsed twice, so both date arguments receive the same value.
            return new ApplicationDateTimeEntity(DateTime.Parse(stringinput), DateTime.Parse(stringinput), true);
        }

        public static DateTime ToDate(this string stringinput)
        {
            return DateTime.Parse(stringinput);
        }
    }
}
