/*
 * Describes one payment: the shared properties plus payment id, name, code, amount and notes.
 */
namespace PosTranslatorCommon.DataModel
{
    public class Payments : CommonProperties
    {
        public long? PaymentId;
        public string PaymentName = "";
        public string PaymentCode = "";
        public double? PaymentValue;

        public string Notes = "";
    }
}
