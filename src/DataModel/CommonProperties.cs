/*
 * Holds the properties shared by transaction headers, discounts and payments, which all derive
 * from it: brand, source, site, location, sales type, the staff who created, closed and
 * authorized, start and end times, end device, currency, and the business date split into calendar
 * fields. Name strings start empty, so an unset name reads as empty rather than null, while ids
 * and numbers stay null until set.
 */
using System;

namespace PosTranslatorCommon.DataModel
{
    public class CommonProperties
    {
        public long? TimeId;
        public long? BrandId;
        public string BrandName = "";
        public long? SourceId;
        public string Source = "";
        public int? SalesDayId;
        public long? TransactionId;
        public string SiteIdString = "";
        public long? LocationId;
        public string LocationName = "";
        public string SalesTypeName = "";
        public long? DailyGlobalNumber;
        public long? DailyPosNumber;
        public long? SalesTypeId;

        public long? CreatedBy;
        public string CreatedByName = "";

        public long? ClosedBy;
        public string ClosedByName = "";

        public long? AuthorizedBy;
        public string AuthorizedByName = "";

        /// <summary>
        /// These keep their UTC offset, unlike BusinessDate below, which is a plain DateTime with
        /// no offset.
        /// </summary>
        public DateTimeOffset? StartDateTime;
        public DateTimeOffset? EndDateTime;

        public long? EndPosDeviceId;
        public string EndPosDeviceName = "";

        public string Currency = "";

        public DateTime? BusinessDate;

        public int? TransactionYear;
        public int? TransactionMonth;
        public int? TransactionDay;
        public int? TransactionHour;
        public int? TransactionDayTypeId;
        public string TransactionDayType = "";
        public int? TransactionDayPartId;
        public string TransactionDayPartName = "";

        public long? Index;
    }

}
