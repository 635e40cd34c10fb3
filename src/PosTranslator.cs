using System.Collections.Generic;
using PosTranslatorCommon.DataModel;

namespace PosTranslatorCommon
{
    /// <summary>
    /// What a host drives a translator through: it feeds the captured characters, takes out the
    /// translated records and keeps the unfinished remainder for the next read.
    /// </summary>
    public interface PosTranslator
    {
        void SetExtraData(string data);
        string GetOtherData();
        void Reset();
        string GetEndOfTransactionDetection(string translator, string version);
        string GetEndOfTransactionDetection();
        void EnqueueChars(char[] chars);
        List<SLCloudPosTransaction> DequeueTransactions();
        List<ClockInClockOut> DequeueClockInClockOut();
        bool IsWorthWhileAttemptingTranslation();
        List<char> GetRemainderBuffer();
        int GetPurgeIndex();
        List<string> GetPurgedLines();
        long MakeDateTime(string dateTime);
    }
}
