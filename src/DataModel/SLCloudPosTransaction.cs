namespace PosTranslatorCommon.DataModel
{
    /// <summary>
    /// One translated journal record: its transaction and the terminal and operator that made it.
    /// </summary>
    public class SLCloudPosTransaction
    {
        public PosTransaction transaction;
        public string terminalId = string.Empty;
        public string operatorId = string.Empty;
    }
}
