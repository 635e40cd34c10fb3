/*
 * Feeds a sale followed by a clock-in record and a clock-out record. The clock records must come
 * out with operator, source, type and UTC time, while only the sale becomes a transaction.
 */
using System;
using System.Linq;
using Xunit;

namespace PosTranslatorCommon.Tests
{
    public class GilbarcoClockTests
    {
        [Fact]
        public void ClockRecordsGiveClockInClockOutAndNoTransaction()
        {
            // Neither record has a TerminalNumber line, and each ends with its own end marker
            // line.
            string[] clocks =
            {
                "1607929200.000 TransactionNumber:\t1006\\n",
                "1607929200.100 OperatorId:\t7\\n",
                "1607929200.200 EventTime:\t2020-12-14T07:00:00\\n",
                "1607929200.300 Clock In\\n",
                "1607929200.400 \\n",
                "1607959800.000 TransactionNumber:\t1007\\n",
                "1607959800.100 OperatorId:\t7\\n",
                "1607959800.200 EventTime:\t2020-12-14T15:30:00\\n",
                "1607959800.300 Clock Out\\n",
                "1607959800.400 \\n",
            };
            PosTranslator translator = new Gilbarco { Protocol = "Gilbarco", Source = "journal.txt" };
            translator.EnqueueChars(Journal.Capture(Journal.Sale, clocks).ToCharArray());

            var clockRecords = translator.DequeueClockInClockOut();

            Assert.Equal(2, clockRecords.Count);
            Assert.All(clockRecords, c => Assert.Equal("7", c.operatorId));
            Assert.All(clockRecords, c => Assert.Equal("journal.txt", c.source));
            Assert.Equal("Clock In", clockRecords[0].type);
            // The EventTime stamp has no offset and comes back as a UTC time.
            Assert.Equal(new DateTime(2020, 12, 14, 7, 0, 0, DateTimeKind.Utc), clockRecords[0].starttime);
            // Only the side that matches the clock type is set.
            Assert.Null(clockRecords[0].endtime);
            Assert.Equal("Clock Out", clockRecords[1].type);
            Assert.Equal(new DateTime(2020, 12, 14, 15, 30, 0, DateTimeKind.Utc), clockRecords[1].endtime);
            Assert.Null(clockRecords[1].starttime);
            // Clock records give no transaction, so the only transaction is the sale, number 1001.
            Assert.Equal(1001UL, translator.DequeueTransactions().Single().transaction.transactionNumber);
        }
    }
}
