/*
 * Builds journal captures for the tests and runs them through a fresh Gilbarco translator. Capture
 * joins any number of line groups with CRLF. Translate feeds one capture in a single call and
 * returns whatever transactions come out.
 */
using System.Collections.Generic;
using PosTranslatorCommon.DataModel;

namespace PosTranslatorCommon.Tests
{
    /// <summary>
    /// Journal captures in the register's format: CRLF lines, a 14-character time token, a space,
    /// then the text and its "\n" marker.
    /// </summary>
    public static class Journal
    {
        /// <summary>
        /// A whole sale record: header lines, three items with a quantity change among them, an
        /// unrelated text line, a total, a tender, and the end marker line whose text is only "\n".
        /// </summary>
        public static readonly string[] Sale =
        {
            "1607940300.100 TransactionNumber:\t1001\\n",
            "1607940300.200 TerminalNumber:\t2\\n",
            "1607940300.300 OperatorId:\t42\\n",
            "1607940300.400 EventTime:\t2020-12-14T10:05:00\\n",
            "1607940301.000 1.\tCOKE 20OZ\t$1.99\\n",
            "1607940302.000 2.\tCHIPS\t$2.50\\n",
            "1607940303.000 QUANTITY CHANGE:\t1.0\t2.0\tCHIPS\t$5.00\\n",
            "1607940304.000 3.\tCOUPON\t-$0.50\\n",
            "1607940305.000 Customer Birthdate is 01/01/1990\\n",
            "1607940306.000 TOTAL\t$6.49\\n",
            "1607940307.000 CASH\t$10.00\\n",
            "1607940308.000 \\n",
        };

        public static string Capture(params IEnumerable<string>[] parts)
        {
            List<string> lines = new List<string>();
            foreach (var part in parts)
                lines.AddRange(part);

            // No CRLF follows the last line, so the capture ends right after its final line's
            // text.
            return string.Join("\r\n", lines);
        }

        public static List<SLCloudPosTransaction> Translate(params IEnumerable<string>[] parts)
        {
            // Each call makes a new translator with only Protocol set, so no buffered state
            // carries over between tests.
            PosTranslator translator = new Gilbarco { Protocol = "Gilbarco" };
            translator.EnqueueChars(Capture(parts).ToCharArray());
            return translator.DequeueTransactions();
        }
    }
}
