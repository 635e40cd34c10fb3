namespace PosTranslatorCommon.DataModel
{
    /// <summary>
    /// One product line of a Data record; it carries only the transaction's identifying fields.
    /// </summary>
    public class Products : CommonProperties
    {
    }
}
