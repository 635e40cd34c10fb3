/*
 * Describes one discount: the shared properties plus group, identity, print name, code, amount,
 * percent and notes.
 */
namespace PosTranslatorCommon.DataModel
{
    public class Discounts: CommonProperties
    {
        public long? DiscountGroupId;
        public string DiscountGroupName = "";
        public long? DiscountId;
        public string DiscountName = "";
        public string DiscountPrintName = "";
        public string DiscountCode = "";

        public long? ProductIndex;
        public double? DiscountValue;
        /// <summary>
        /// A short, so it holds whole numbers only, kept apart from the amount in DiscountValue.
        /// </summary>
        public short? PercentValue;
        public bool? IsPromotion;

        public string Notes = "";
    }
}
