using System.Text.Json.Serialization;

namespace PosTranslatorCommon.DataModel
{
    /// <summary>
    /// For a given PosProtocol (e.g. POSLink), list the type of all line items that the protocol produces
    /// </summary>
    public enum PosLineItemType
    {
        /// <summary>
        /// Only this member is pinned to 0; the rest take implicit values by order, so reordering
        /// changes their numbers.
        /// </summary>
        Unset = 0,              // This type is only set as the default when the item is created and MUST be overridden. Type = Unset should not occur
        Identification,
        SalesTotal,
        InternalCurrencyExchange,
        ChangeDue,
        CashTender,
        Check,
        NonCashTender,
        Reconcile,
        Item,
        Command,
        Globalization,
        Text,
        Discount,
    }

    public class PosLineItem
    {
        public string subType = null;
        public long? internalUTC = null;
        public string text = null;
        public string code = null;
        public double? amount = null;

        // must be a non-obsolete means to pass quantity=0 also
        public double? quantity = null;

        // one of isManual and program workflow may NOT need both flags
        public bool? isManual = null;

        // one of isVoid and program workflow may NOT need both flags
        public bool? isVoid = null;     // NOTE not used, if ever, for type = CommandResult.MODIFIER

        public bool? isInquiry = null; // Signature loop only

        public bool? isDenied = null;   // to use as a way to show credit funds not available .. or neither are Tenders or Commands?



        public string extStr1 = null;
        public string extStr2 = null;
        public string extStr3 = null;

        public bool? extBool1 = null;
        public bool? extBool2 = null;
        public bool? extBool3 = null;
        public bool? extBool4 = null;
        public bool? extBool5 = null;
        public bool? extBool6 = null;

        public double? extNum1 = null;
        public double? extNum2 = null;
        public double? extNum3 = null;

        /// <summary>
        /// Defaults to Unset, so callers must pass a type here or call SetLineItemType afterwards.
        /// </summary>
        public PosLineItem(PosLineItemType _type = PosLineItemType.Unset)
        {
            Type = _type;
        }

        /// <summary>
        /// Skipped by JSON because it is computed from Type.
        /// </summary>
        [JsonIgnore]
        public bool IsTender
        {
            get
            {
                switch(Type)
                {
                    case PosLineItemType.CashTender:
                    case PosLineItemType.Check:
                    case PosLineItemType.NonCashTender:
                    case PosLineItemType.Reconcile:
                        return true;
                }
                return false;
            }
        }

        // hide the lower-case-named type, which must be that way for now to consume it with
        // other systems
        [JsonIgnore]
        public PosLineItemType Type { get; private set; }

        // allow code to set the type, since the setter cannot be used above to ensure it
        // is lowerCase when consuming data from other systems
        public void SetLineItemType(PosLineItemType _type)
        {
            Type = _type;
        }

        // offer a camelCased API facing version of the data
        public string type { 
            get {
                var s = Type.ToString();
                return char.ToLowerInvariant(s[0]) + s.Substring(1);                
            }
        }
    }
}
