/*
 * Holds one clock-in/clock-out record as public fields: ids paired with display-name strings,
 * start and end times, a duration, the operator, and the business date split into calendar and
 * day-part fields. Strings start empty rather than null, while ids, times and numbers are nullable
 * and start unset.
 */
using System;

namespace PosTranslatorCommon.DataModel
{
    public class ClockInClockOut
    {
        public long? timeId;
        public long? brandId;
        public string brandName = string.Empty;
        public long? sourceId;
        public string source = string.Empty;
        public long? siteId;
        public string siteIdString = string.Empty;
        public long? locationId;
        public string locationName = string.Empty;
        public long? typeId;
        public string type = string.Empty;
        public DateTime? starttime;
        public DateTime? endtime;
        /// <summary>
        /// Stored on its own; nothing in this class computes it from starttime and endtime, so the
        /// three can disagree.
        /// </summary>
        public long? duration;
        public string operatorId = string.Empty;
        public string operatorName = string.Empty;

        public DateTime? businessDate;
        public int? dataYear;
        public int? dataMonth;
        public int? dataDay;
        public int? dataHour;
        public int? dataDayTypeId;
        public string dataDayType = string.Empty;
        public int? dataDayPartId;
        public string dataDayPartName = string.Empty;
    }
}
