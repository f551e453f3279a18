/*
 * Contract for helper conversions: URL security chosen by configuration, splitting an image string
 * into chunks, and nullable Guid and date parsing.
 */
using System;
using System.Collections.Generic;

namespace CydaRel.Tracker.Core.Common;

public interface IUtilities
{
    string GetUrlSecurityBasedOnConfiguration(string url);
    IEnumerable<string> ImageSplit(string str, int maxChunkSize);

    Guid? ConvertToGuid(string guidStringInput);

    DateTime? DateParse(string dateTimeInStringFormat);
}
