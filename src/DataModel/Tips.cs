namespace PosTranslatorCommon.DataModel
{
    /// <summary>
    /// One tip of a Data record; it carries only the transaction's identifying fields.
    /// </summary>
    public class Tips : CommonProperties
    {
    }
}
