/*
 * Holds one transaction's number, type code, amount, external and internal start and end times,
 * and generic extension slots as public fields, with no behavior of its own.
 */
namespace PosTranslatorCommon.DataModel
{
    public class BITransaction
    {
        public ulong? transactionNumber = null;
        public string transactionTypeCode = null;
        public double? amount = null;
        /// <summary>
        /// Defaults to true, unlike the nullable fields around it, so it reads as set even when no
        /// caller assigned it.
        /// </summary>
        public bool isExternalTimeUTC = true;

        /// <summary>
        /// Unlike the three other times, this one is not nullable and starts at 0, so an unset
        /// start cannot be told apart from a real 0.
        /// </summary>
        public long externalStart = 0;
        public long? internalStartUTC;
        public long? internalEndUTC;
        public long? externalEnd;

        public string extStr1 = null;
        public string extStr2 = null;
        public string extStr3 = null;

        public bool? extBool1 = null;
        public bool? extBool2 = null;
        public bool? extBool3 = null;

        public double? extNum1 = null;
        public double? extNum2 = null;
        public double? extNum3 = null;

        public string protocolId = null;
    }
}
