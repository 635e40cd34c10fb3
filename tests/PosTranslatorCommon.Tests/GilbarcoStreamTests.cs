/*
 * Checks stream handling. Records are held back until an end marker arrives, and lines without a
 * full time token are purged. The unfinished tail stays in the remainder buffer, and the purge
 * index points past the last whole record. Also covers Reset and both forms of end-of-transaction
 * detection.
 */
using System.Linq;
using Xunit;

namespace PosTranslatorCommon.Tests
{
    public class GilbarcoStreamTests
    {
        private static readonly string[] Banner = { "*** JOURNAL CAPTURE ***", "SHIFT 2 OPENED" };
        private static readonly string[] Tail =
        {
            "1607940400.000 TransactionNumber:\t1002\\n",
            "1607940401.000 1.\tCOFFEE\t$1.29\\n",
        };

        [Fact]
        public void BuffersRecordsAndKeepsTheUnfinishedTail()
        {
            Gilbarco started = new Gilbarco();
            started.EnqueueChars(Journal.Capture(Journal.Sale.Take(4)).ToCharArray());
            // Four sale lines without the end marker line are not yet worth translating.
            Assert.False(started.IsWorthWhileAttemptingTranslation());

            Gilbarco translator = new Gilbarco();
            // Inserts a line with a ten-character time token after the fifth sale line; it is
            // expected among the purged lines and absent from lines.
            string[] sale = Journal.Sale.Take(5).Append("16079403.0 short token\\n").Concat(Journal.Sale.Skip(5)).ToArray();
            translator.EnqueueChars(Journal.Capture(Banner, sale, Tail).ToCharArray());

            Assert.True(translator.IsWorthWhileAttemptingTranslation());
            Assert.Equal(Journal.Sale.Concat(Tail), translator.lines);
            Assert.Contains("16079403.0 short token\\n", translator.purgedLines);
            // GetPurgedLines is expected to give only the banner lines, although purgedLines also
            // holds the short-token line.
            Assert.Equal(Banner, translator.GetPurgedLines());
            Assert.Single(translator.DequeueTransactions());

            // The tail has no end marker, so it stays as characters joined by CRLF, with no CRLF
            // after its last line.
            Assert.Equal(string.Join("\r\n", Tail), new string(translator.GetRemainderBuffer().ToArray()));
            Assert.Equal(Tail, translator.lines);
            Assert.Empty(translator.DequeueTransactions());

            string ended = Journal.Capture(Banner, Journal.Sale);
            translator.EnqueueChars(ended.ToCharArray());
            // With nothing after the end marker, the purge index is the capture's length; once
            // "\r\n" and a new line follow, it moves two further, to where the next record starts.
            Assert.Equal(ended.Length, translator.GetPurgeIndex());
            translator.EnqueueChars((ended + "\r\n" + Tail[0]).ToCharArray());
            Assert.Equal(ended.Length + 2, translator.GetPurgeIndex());
        }

        [Fact]
        public void EndOfTransactionDetectionGivesItsJson()
        {
            PosTranslator translator = new Gilbarco();

            Assert.Equal("{ \"translator\": \"Gilbarco\",\n \"version\": \"1.0\",\n \"lineEquals\": \"\\n\"\n}", translator.GetEndOfTransactionDetection("Gilbarco", "1.0"));
            // The no-argument form is an indented serialization with null fields and isRaw false;
            // ReplaceLineEndings keeps the comparison independent of the platform's newline.
            Assert.Equal("{\n  \"translator\": null,\n  \"version\": null,\n  \"isRaw\": false,\n  \"lineEquals\": null\n}", translator.GetEndOfTransactionDetection().ReplaceLineEndings("\n"));
        }

        [Fact]
        public void ResetEmptiesTheTranslator()
        {
            Gilbarco translator = new Gilbarco();
            string[] sale = (string[])Journal.Sale.Clone();
            // An event time with a space in place of the "T" is expected to add a log message
            // while the record still translates.
            sale[3] = "1607940300.400 EventTime:\t2020-12-14 10:05:00\\n";
            translator.EnqueueChars(Journal.Capture(Banner, sale).ToCharArray());
            Assert.Single(translator.DequeueTransactions());
            Assert.NotEmpty(translator._logMessages);

            // Reset must empty the character buffer, the lines, the purged lines and the log.
            translator.Reset();

            Assert.Empty(translator._buffer);
            Assert.Empty(translator.lines);
            Assert.Empty(translator.purgedLines);
            Assert.Empty(translator._logMessages);
            Assert.Empty(translator.DequeueTransactions());
        }
    }
}
