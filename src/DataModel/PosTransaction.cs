using System.Collections.Generic;

namespace PosTranslatorCommon.DataModel
{
    /// <summary>
    /// A BITransaction with its line items; items stays null until the first AddLineItem call.
    /// </summary>
    public class PosTransaction : BITransaction
    {
        public List<PosLineItem> items;

        public bool? extBool4 = null;

        public double? extNum6 = null;

        public double? refundAmount = null;

        public void AddLineItem(PosLineItem lineItem)
        {
            if (items == null)
                items = new List<PosLineItem>();

            items.Add(lineItem);
        }

        public void AddRefundAmount(double amount)
        {
            refundAmount = (refundAmount ?? 0) + amount;
        }
    }
}
