/*
 * Turns a text log feed into point-of-sale transactions. EnqueueChars replaces the character
 * buffer with a new chunk and splits it on CRLF. It appends lines whose first space-separated
 * field is 14 characters long to lines, starting from the first transaction-start line, and sends
 * rejected lines to purgedLines. A line whose second space-separated field is the literal two
 * characters backslash-n ends a transaction; DequeueTransactions and DequeueClockInClockOut cut
 * lines into groups at those markers and pass each group to GenerateTransaction with both result
 * lists. GetRemainderBuffer and GetPurgeIndex locate the text after the last end marker, and
 * GetRemainderBuffer makes it the new content of lines, while the private helpers pull ids, times,
 * amounts and line items out of single log lines and keep running totals in transaction fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PosTranslatorCommon.DataModel;
using PosTranslatorCommon.Util;

namespace PosTranslatorCommon
{
    public partial class Gilbarco : PosTranslator
    {
        /// <summary>
        /// One tracked item, with its description, amount and quantity as last set by
        /// CreateNewLineItem or by a quantity change, kept in the realQuantities list that
        /// ChangeQuantity searches by description and old quantity.
        /// </summary>
        public class CurrentItem
        {
            public string description;
            public double amount;
            public double quantity;
            public CurrentItem() { }
            /// <summary>
            /// Quantity defaults to 1 for this form.
            /// </summary>
            public CurrentItem(string descr, double amt)
            {
                description = descr;
                amount = amt;
                quantity = 1;
            }
            public CurrentItem(string descr, double amt, double qty)
            {
                description = descr;
                amount = amt;
                quantity = qty;
            }
        }
        public string Protocol { get; set; }
        public string Version { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Holds only the latest chunk given to EnqueueChars, which clears it first;
        /// IsWorthWhileAttemptingTranslation, GetRemainderBuffer, GetPurgeIndex and GetPurgedLines
        /// all re-split this buffer rather than reading lines.
        /// </summary>
        public List<char> _buffer { get; private set; } = new List<char>();
        /// <summary>
        /// Parse failures from the time and line-item helpers are appended here rather than thrown.
        /// </summary>
        public List<string> _logMessages { get; private set; } = new List<string>();

        /// <summary>
        /// Kept lines grow across EnqueueChars calls, since only Reset and GetRemainderBuffer
        /// replace the list; each Dequeue call walks all of it again.
        /// </summary>
        public List<string> lines = new List<string>();
        /// <summary>
        /// Lines rejected by EnqueueChars accumulate here until GetRemainderBuffer clears the list.
        /// </summary>
        public List<string> purgedLines = new List<string>();
        /// <summary>
        /// Reset returns these per-feed values to empty along with the buffers.
        /// </summary>
        private string storeId = string.Empty;
        private string terminalId = string.Empty;
        private List<string> noSaleTransactions = new List<string>();
        private string noSaleTransNum = "";
        private string noSaleTime = "";

        public Gilbarco()
        {
        }

        /// <summary>
        /// The argument is ignored.
        /// </summary>
        public void SetExtraData(string data)
        {
        }

        public string GetOtherData()
        {
            // Always returns the empty string.
            return "";
        }

        /// <summary>
        /// Replaces every list with a new empty one instead of clearing it, so a list obtained
        /// earlier through a getter keeps its contents.
        /// </summary>
        public void Reset()
        {
            _buffer = new List<char>();
            _logMessages = new List<string>();

            lines = new List<string>();
            purgedLines = new List<string>();
            storeId = string.Empty;
            terminalId = string.Empty;
            noSaleTransactions = new List<string>();
            noSaleTransNum = "";
            noSaleTime = "";
        }

        /// <summary>
        /// Builds the JSON by string concatenation, so translator and version go between quotes
        /// exactly as given, with no escaping; lineEquals is written as the JSON escape \n, which a
        /// JSON reader turns into one newline character.
        /// </summary>
        public string GetEndOfTransactionDetection(string translator, string version)
        {
            string json = "";
            json += "{";
            json += string.Format(" \"translator\": \"{0}\",\n", translator);
            json += string.Format(" \"version\": \"{0}\",\n", version);
            json += string.Format(" \"lineEquals\": \"\\n\"\n");
            json += "}";

            return json;
        }

        /// <summary>
        /// Replaces the buffer with this chunk and classifies each CRLF-separated line; the start
        /// gate transLine is local, so every call purges lines until it sees its own
        /// TransactionNumber:, Transaction Resumed: or Refund Transaction line.
        /// </summary>
        public void EnqueueChars(char[] chars)
        {
            _buffer.Clear();
            foreach (var j in chars)
            {
                _buffer.Add(j);
            }

            string buffer = new string(_buffer.ToArray());
            // A chunk ending in CRLF yields a final empty string, which has no space and so goes
            // to purgedLines.
            string[] lastTransLines = buffer.Split("\r\n");

            bool transLine = false;
            foreach (var line in lastTransLines)
            {
                // Kept lines must have a space and a first field of exactly 14 characters;
                // anything else, empty lines included, is purged.
                if(line.Contains(" "))
                {
                    string internalStart = line.Split(' ')[0];
                    if(internalStart.Length != 14)
                    {
                        purgedLines.Add(line);
                        continue;
                    }
                }
                else
                {
                    purgedLines.Add(line);
                    continue;
                }

                // The search is for the two characters backslash and n, not a newline; when text
                // follows the first one, more log text has been joined onto this line.
                if (line.Contains("\\n"))
                {
                    // Index 1 is the text between the first and second backslash-n, or everything
                    // after it when there is only one; it is empty when the line ends there, and
                    // that case falls through to the normal path.
                    string nextLine = line.Split("\\n")[1];
                    if(!string.IsNullOrEmpty(nextLine))
                    {
                        if (nextLine.Contains(" "))
                        {
                            string val = nextLine.Split(' ')[0];
                            // A following 14-character field means a second log line was joined
                            // on, so the line is cut just after the backslash-n and both halves
                            // are kept; these halves skip the start gate below, so they are kept
                            // even before a start line is seen.
                            if (val.Length == 14)
                            {
                                lines.Add(line.Substring(0, line.IndexOf("\\n") + 2));
                                lines.Add(line.Substring(line.IndexOf("\\n") + 2));
                                continue;
                            }
                            else
                            {
                                // Joined text with a space but without a 14-character first field
                                // purges the whole line, its first part included.
                                purgedLines.Add(line);
                                continue;
                            }
                        }
                        else
                        {
                            // Trailing text without a space goes to purgedLines, while the part up
                            // to and including the backslash-n is kept.
                            lines.Add(line.Substring(0, line.IndexOf("\\n") + 2));
                            purgedLines.Add(line.Substring(line.IndexOf("\\n") + 2));
                            continue;
                        }
                    }
                }
              
                // Once a start line is seen, every later valid line in this chunk is kept without
                // further label checks.
                if(!transLine)
                {
                    if (line.Contains("TransactionNumber:") || line.Contains("Transaction Resumed:") || line.Contains("Refund Transaction"))
                    {
                        transLine = true;
                    }
                    else
                    {
                        purgedLines.Add(line);
                        continue;
                    }
                }
                lines.Add(line);
            }
        }

        /// <summary>
        /// Returns an empty list unless the buffer holds both a start line and an end marker. The
        /// marker line is added to its group before the group is passed on, and lines after the
        /// last marker are left out of this result but stay in lines.
        /// </summary>
        public List<SLCloudPosTransaction> DequeueTransactions()
        {
            List<SLCloudPosTransaction> PosTransactions = new List<SLCloudPosTransaction>();
            List<ClockInClockOut> ClockInClockOutTransactions = new List<ClockInClockOut>();

            if (!IsWorthWhileAttemptingTranslation()) return PosTransactions;

            List<string> dataLinesForOneTrans = new List<string>();
            foreach (var nextLine in lines)
            {
                if(!string.IsNullOrEmpty(nextLine))
                {
                    if (nextLine.Contains(" "))
                    {
                        // A line with a space always splits into at least two parts, so index 1
                        // exists.
                        string val = nextLine.Split(' ')[1];
                        if (val == "\\n")
                        {
                            dataLinesForOneTrans.Add(nextLine);

                            // dataLinesForOneTrans is reused and cleared after the call, so the
                            // group's lines are only available in it during the call.
                            GenerateTransaction(dataLinesForOneTrans, PosTransactions, ClockInClockOutTransactions);
                            dataLinesForOneTrans.Clear();
                        }
                        else
                        {
                            dataLinesForOneTrans.Add(nextLine);
                        }
                    }
                    else
                    {
                        dataLinesForOneTrans.Add(nextLine);
                    }
                }
            }
            return PosTransactions;
        }

        /// <summary>
        /// Runs the same grouping as DequeueTransactions and returns the clock list instead;
        /// GenerateTransaction is called again for every group, and anything it adds to the local
        /// transaction list is not returned.
        /// </summary>
        public List<ClockInClockOut> DequeueClockInClockOut()
        {
            List<SLCloudPosTransaction> PosTransactions = new List<SLCloudPosTransaction>();
            List<ClockInClockOut> ClockInClockOutTransactions = new List<ClockInClockOut>();

            if (!IsWorthWhileAttemptingTranslation()) return ClockInClockOutTransactions;

            List<string> dataLinesForOneTrans = new List<string>();
            foreach (var nextLine in lines)
            {
                if (!string.IsNullOrEmpty(nextLine))
                {
                    if (nextLine.Contains(" "))
                    {
                        string val = nextLine.Split(' ')[1];
                        if (val == "\\n")
                        {
                            dataLinesForOneTrans.Add(nextLine);

                            GenerateTransaction(dataLinesForOneTrans, PosTransactions, ClockInClockOutTransactions);
                            dataLinesForOneTrans.Clear();
                        }
                        else
                        {
                            dataLinesForOneTrans.Add(nextLine);
                        }
                    }
                    else
                    {
                        dataLinesForOneTrans.Add(nextLine);
                    }
                }
            }
            return ClockInClockOutTransactions;
        }

        /// <summary>
        /// Checks the raw buffer, not lines: true when some line holds a start label and some line
        /// has backslash-n as its second space-separated field, in any order, so a marker before
        /// the start line still counts.
        /// </summary>
        public bool IsWorthWhileAttemptingTranslation()
        {
            List<string> transLines = new List<string>();

            string buffer = new string(_buffer.ToArray());
            string[] lastTransLines = buffer.Split("\r\n");

            foreach (var j in lastTransLines)
            {
                transLines.Add(j);
            }

            bool startLine = false;
            bool endLine = false;

            foreach (var line in transLines)
            {
                if(!string.IsNullOrEmpty(line))
                {
                    if (line.Contains("TransactionNumber:") || line.Contains("Transaction Resumed:") || line.Contains("Refund Transaction"))
                    {
                        startLine = true;
                    }

                    if (line.Contains(" "))
                    {
                        string val = line.Split(' ')[1];
                        if (val == "\\n")
                        {
                            endLine = true;
                        }
                    }
                }
            }

            return startLine && endLine;
        }

        /// <summary>
        /// Keeps the raw lines after the last end marker, because every marker resets the list;
        /// lines before the first marker and the marker lines themselves are never kept, and with
        /// no marker the result is empty. For example, buffer lines a, M, b, M2, c, d with markers
        /// M and M2 give c and d.
        /// </summary>
        public List<char> GetRemainderBuffer()
        {
            List<string> transLines = new List<string>();

            string buffer = new string(_buffer.ToArray());
            string[] lastTransLines = buffer.Split("\r\n");

            foreach (var j in lastTransLines)
            {
                transLines.Add(j);
            }

            List<string> retVal = new List<string>();
            bool foundEnd = false;
            foreach (var line in transLines)
            {
                if (line.Contains(" "))
                {
                    string val = line.Split(' ')[1];
                    if (val == "\\n")
                    {
                        foundEnd = true;
                        retVal = new List<string>();
                    }
                    else
                    {
                        if (foundEnd) retVal.Add(line);
                    }
                }
                else
                {
                    if (foundEnd) retVal.Add(line);
                }
            }

            // The kept lines are joined with their CRLF separators, so the returned chars are the
            // original tail.
            var ret = string.Join("\r\n", retVal);

            // lines now holds these raw tail lines, unfiltered by the 14-character rule, and lines
            // added by the next EnqueueChars follow them.
            lines = retVal;
            purgedLines.Clear();
            return ret.ToList();
        }

        /// <summary>
        /// Walks back from the last line and takes each line's length, plus two for the CRLF after
        /// every line but the last, off the buffer count until it reaches an end-marker line.
        /// </summary>
        public int GetPurgeIndex()
        {
            List<string> transLines = new List<string>();

            string buffer = new string(_buffer.ToArray());
            string[] lastTransLines = buffer.Split("\r\n");

            foreach (var j in lastTransLines)
            {
                transLines.Add(j);
            }

            // Example: lines M and ab, where M is a 16-character marker, make a 20-character
            // buffer; walking back, ab takes off 2 with no CRLF after the last line to give 18,
            // then M returns 18, the index where ab starts.
            int retVal = _buffer.Count;

            for(int i = transLines.Count - 1; i >= 0; i--)
            {
                if(transLines[i].Contains(" "))
                {
                    string val = transLines[i].Split(' ')[1];
                    if (val == "\\n")
                    {
                        return retVal;
                    }
                    else
                    {
                        retVal -= transLines[i].Length + (i < transLines.Count - 1 ? 2 : 0);
                    }
                }
                else
                {
                    retVal -= transLines[i].Length + (i < transLines.Count - 1 ? 2 : 0);
                }
            }

            // With no marker the walked value is not used and this fallback is returned; for an
            // empty buffer it is -1.
            return _buffer.Count - 1;
        }

        /// <summary>
        /// Returns the raw buffer lines before the first TransactionNumber: or Transaction Resumed:
        /// line, or every line when there is none; a Refund Transaction line does not stop it, and
        /// the purgedLines field is not read.
        /// </summary>
        public List<string> GetPurgedLines()
        {
            List<string> transLines = new List<string>();

            string buffer = new string(_buffer.ToArray());
            string[] lastTransLines = buffer.Split("\r\n");

            foreach (var j in lastTransLines)
            {
                transLines.Add(j);
            }

            List<string> purgeList = new List<string>();
            foreach (var line in transLines)
            {
                if (line.Contains("TransactionNumber:") || line.Contains("Transaction Resumed:"))
                {
                    return purgeList;
                }

                purgeList.Add(line);
            }

            return purgeList;
        }

        /// <summary>
        /// Serializes a new EndOfTransactionDetection with no field set, so the indented JSON
        /// carries null strings and isRaw false.
        /// </summary>
        public string GetEndOfTransactionDetection()
        {
            EndOfTransactionDetection endOfTransactionDetection = new EndOfTransactionDetection();
            return JsonConvert.SerializeObject(endOfTransactionDetection, Formatting.Indented);
        }

        /// <summary>
        /// Plain settings data; Json.NET writes these public fields under their own names.
        /// </summary>
        public class EndOfTransactionDetection
        {
            public string translator;
            public string version;
            public bool isRaw;
            public string lineEquals;
        }

        /// <summary>
        /// The pattern needs a real tab after the label; the digits of the first matching line are
        /// returned, or an empty string when no line matches. For example, TransactionNumber:, a
        /// tab and 42 give 42.
        /// </summary>
        private static string GetTransNumId(List<string> oneTransStrings)
        {
            string retVal = string.Empty;
            string searchStr = "TransactionNumber:\t\\d+";
            foreach (var s in oneTransStrings)
            {
                if (Regex.IsMatch(s, searchStr))
                {
                    retVal = Regex.Match(s, searchStr).Value;
                    retVal = Regex.Match(retVal, @"\d+").Value;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Same approach as GetTransNumId, for the TerminalNumber: label.
        /// </summary>
        private string GetTerminalId(List<string> oneTransStrings)
        {
            string retVal = string.Empty;
            string searchStr = "TerminalNumber:\t\\d+";
            foreach (var s in oneTransStrings)
            {
                if (Regex.IsMatch(s, searchStr))
                {
                    retVal = Regex.Match(s, searchStr).Value;
                    retVal = Regex.Match(retVal, @"\d+").Value;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Same approach as GetTransNumId, for the OperatorId: label.
        /// </summary>
        private string GetOperator(List<string> oneTransStrings)
        {
            string retVal = string.Empty;
            string searchStr = "OperatorId:\t\\d+";
            foreach (var s in oneTransStrings)
            {
                if (Regex.IsMatch(s, searchStr))
                {
                    retVal = Regex.Match(s, searchStr).Value;
                    retVal = Regex.Match(retVal, @"\d+").Value;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the text after EventTime: or, failing that, after Transaction Suspended:, with
        /// backslash-t pairs removed and cut at the first backslash-n, or an empty string
        /// otherwise. A matching line with no backslash-n after the label makes IndexOf return -1,
        /// and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetDateTime(string dataline)
        {
            string retVal = string.Empty;
            if (dataline.Contains("EventTime:"))
            {
                // 10 is the length of EventTime:, so the value starts right after the label;
                // Replace drops the two-character text backslash-t, not real tab characters.
                retVal = dataline.Substring(dataline.IndexOf("EventTime:") + 10).Trim().Replace("\\t", "");
                retVal = retVal.Substring(0, retVal.IndexOf("\\n"));
            }
            else if(dataline.Contains("Transaction Suspended:"))
            {
                // 22 is the length of Transaction Suspended:.
                retVal = dataline.Substring(dataline.IndexOf("Transaction Suspended:") + 22).Trim().Replace("\\t", "");
                retVal = retVal.Substring(0, retVal.IndexOf("\\n"));
            }
            return retVal;
        }

        /// <summary>
        /// Encodes hour and minute as a decimal like "9.05" for 09:05, as ConvertTimeToDouble does.
        /// </summary>
        private double GetTime(string dataline)
        {
            string time = string.Empty;
            if (dataline.Contains("EventTime:"))
            {
                time = dataline.Substring(dataline.IndexOf("EventTime:") + 10).Trim().Replace("\\t", "");
                time = time.Substring(0, time.IndexOf("\\n"));
            }
            // A line without EventTime: leaves time empty, and parsing the empty string throws
            // FormatException; the text is parsed twice, both times with the current culture.
            int hour = Convert.ToDateTime(time).Hour;
            int min = Convert.ToDateTime(time).Minute;

            string timeString = hour.ToString() + '.' + min.ToString("00");

            return Convert.ToDouble(timeString);
        }
        
        /// <summary>
        /// Splits on the colon, so 9:05 gives 9 + 5/100 = 9.05 and 14:30:00 gives 14.3 with seconds
        /// ignored; a string without a colon fails at ss[1] and is logged, with 0 returned.
        /// </summary>
        private double ConvertTimeToDouble(string hourMinute)
        {
            string[] ss = hourMinute.Split(':');
            try
            {
                return Convert.ToDouble(ss[0]) + (Convert.ToDouble(ss[1]) / 100);
            }
            catch (Exception)
            {
                _logMessages.Add("Error formatting given time " + hourMinute);
                return 0;
            }
        }

        /// <summary>
        /// Takes the first T followed by HH:MM, so a value containing T14:30 gives 14 + 30/100 =
        /// 14.3; when nothing matches, the failure is logged and 0 returned.
        /// </summary>
        private double FormatStartTimeFromDate(string dateTime)
        {
            string searchStr = @"T\d{2}:\d{2}";
            if (Regex.IsMatch(dateTime, searchStr))
            {
                string timeVal = Regex.Match(dateTime, searchStr).Value.Trim('T');
                if (!string.IsNullOrEmpty(timeVal))
                {
                    try
                    {
                        string[] ss = timeVal.Split(':');
                        return Convert.ToDouble(ss[0]) + (Convert.ToDouble(ss[1]) / 100);
                    }
                    catch (Exception)
                    {
                        _logMessages.Add("Invalid Time Format");
                        return 0;
                    }
                }
            }
            _logMessages.Add("Invalid Time Format");
            return 0;
        }
        
        /// <summary>
        /// Needs a dollar sign, optional comma groups, exactly two decimals and then the literal
        /// backslash-n; a minus before the dollar is outside the pattern, so -$5.00 with
        /// backslash-n gives 5.00. $1,234.56 with backslash-n gives 1234.56, and no match gives 0.
        /// </summary>
        private static double ExtractPositiveAmount(string dataline)
        {
            string amount = Regex.Match(dataline, @"\$(\d{1,3},)*\d{1,3}\.\d\d\\n").Value;
            amount = amount.Replace("$", "");
            amount = amount.Replace(",", "");
            amount = amount.Replace("\\n", "");
            double price;
            price = double.TryParse(amount, out price) ? price : 0.0;
            return price;
        }

        /// <summary>
        /// internalEnd with its dots removed must parse as an Int64, or Convert throws. A line
        /// containing Birthdate is becomes two text items split before that phrase, and the
        /// returned item is then one that was not added to the transaction.
        /// </summary>
        private static PosLineItem AddTextLine(ref PosTransaction transaction, string dataline, string internalEnd)
        {
            PosLineItem li = new PosLineItem(PosLineItemType.Text);
            li.internalUTC = Convert.ToInt64(internalEnd.Replace(".", ""));

            // Every backslash-n pair is removed, not only the trailing one, but only when the line
            // ends with one.
            if (dataline.EndsWith(@"\n")) dataline = dataline.Replace(@"\n", "");
            li.text = dataline;

            if(!dataline.Contains("Birthdate is"))
            {
                transaction.AddLineItem(li);
            }
            else
            {
                // Splits on the phrase with its leading space; only the first two pieces are used.
                var newarr = dataline.Split(new string[] { " Birthdate is"}, System.StringSplitOptions.None);
                PosLineItem prevli = new PosLineItem(PosLineItemType.Text);
                prevli.internalUTC = Convert.ToInt64(internalEnd.Replace(".", ""));
                prevli.text = newarr[0];
                transaction.AddLineItem(prevli);

                PosLineItem newli = new PosLineItem(PosLineItemType.Text);
                newli.internalUTC = Convert.ToInt64(internalEnd.Replace(".", ""));
                newli.text = "Birthdate is " + newarr[1];
                transaction.AddLineItem(newli);
            }

            return li;
        }

        /// <summary>
        /// Adds the raw line as text, then builds an Item with the new quantity and amount. When
        /// transaction items with the same description exist, it returns true, sets changeQuantity
        /// to null and moves runningTotal from each such item's old amount to the new one;
        /// otherwise changeQuantity is left for CreateNewLineItem to apply to the next item.
        /// Matching realQuantities entries take the new quantity and amount.
        /// </summary>
        private static bool ChangeQuantity(ref PosTransaction transaction, ref double runningTotal, ref List<CurrentItem> realQuantities, out PosLineItem changeQuantity, string dataline, string internalEnd)
        {
            double number;
            bool retVal = false;

            AddTextLine(ref transaction, dataline, internalEnd);

            // The verbatim pattern matches the label, a real tab, a whole number with .0 and one
            // whitespace character; when found, it is cut out of the line so the later quantity
            // search sees only the new value.
            string oldQuantityString = Regex.Match(dataline, @"QUANTITY CHANGE:\t\d+[.]0\s").Value;
            if (!string.IsNullOrEmpty(oldQuantityString))
            {
                dataline = dataline.Replace(oldQuantityString, "");
            }
            // The first number after the label is the old quantity. The next "n.n"
            // followed by tabs is read as the new quantity.
            oldQuantityString = Regex.Match(oldQuantityString, @"\d+.0\t+").Value;

            // Trailing tabs count as whitespace to TryParse, so 2.0 followed by a tab parses to 2;
            // no match gives 0.
            var oldQuantity = double.TryParse(oldQuantityString, out number) ? number : 0.0;

            // The unescaped dot matches any character, so the pattern finds digits, any single
            // character, one digit and then tabs.
            string prodquantityString = Regex.Match(dataline, @"\d+.\d\t+").Value;
            var quantity = double.TryParse(prodquantityString, out number) ? number : 0.0;

            // ExtractAmount removes the price and its backslash-n from dataline before the
            // quantity text is cut, leaving the description.
            var amount = ExtractAmount(ref dataline);
            dataline = dataline.Replace(prodquantityString, "");

            string description = dataline.Trim();

            changeQuantity = new PosLineItem(PosLineItemType.Item);
            changeQuantity.quantity = quantity;
            changeQuantity.amount = amount;
            changeQuantity.text = description;
            changeQuantity.internalUTC = Convert.ToInt64(internalEnd.Replace(".", ""));

            if(transaction.extNum6.HasValue)
            {
                // extNum6 removes the old quantity's share at unit price and adds the new amount.
                // For example, amount 6.00 at new quantity 3 with old quantity 1 gives 15 - 2 + 6
                // = 19. A quantity of 0 removes the tracked item's amount instead.
                transaction.extNum6 = transaction.extNum6 - (quantity != 0 ? (amount/quantity)*oldQuantity : realQuantities.Where(it => it.description == description && it.quantity == oldQuantity).Select(it => it.amount).FirstOrDefault());
                transaction.extNum6 = transaction.extNum6 + amount;
            }
            else transaction.extNum6 = amount;

            // Description matching is exact string equality with the trimmed remainder of the
            // line.
            if (transaction.items != null)
            {
                foreach (var li in transaction.items)
                {
                    if (li.text == description)
                    {
                        runningTotal -= (double)li.amount;
                        runningTotal += amount;
                        retVal = true;

                        changeQuantity = null;
                    }
                }
            }

            // Every entry with this description that is still at the old quantity moves to the new
            // quantity and amount.
            foreach(var it in realQuantities)
            {
                if(it.description == description && it.quantity == oldQuantity)
                {
                    it.quantity = quantity;
                    it.amount = amount;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Finds an optionally negative dollar amount ending in the literal backslash-n, removes
        /// every occurrence of that text from dataline through the ref, and parses the number, so
        /// -$1,234.50 with backslash-n gives -1234.5. With no match, every backslash-n pair is
        /// removed from dataline and 0 is returned.
        /// </summary>
        private static double ExtractAmount(ref string dataline)
        {
            double number;
            string price = Regex.Match(dataline, @"[-]?[\$](\d{1,3},{0,1})*\d{1,3}(\.\d{1,2})?\\n").Value;
            if(price != "")
            {
                dataline = dataline.Replace(price, "");
                price = price.Replace("$", "");
                price = Regex.Match(price, @"[-]?(\d{1,3},{0,1})*\d{1,3}(\.\d{1,2})?").Value;
            }
            else dataline = dataline.Replace(@"\n", "");
            // TryParse accepts the comma group separator here and uses the current culture.
            return double.TryParse(price.Trim(), out number) ? number : 0.0;
        }

        /// <summary>
        /// Parses one item line into a line item, sets its type from the sign and text, adds
        /// non-negative amounts to extNum6 and records the item in realQuantities. itemNum receives
        /// the leading number before the first tab, or 0.
        /// </summary>
        private PosLineItem CreateNewLineItem(ref PosTransaction transaction, ref PosLineItem changeQuantity, ref List<CurrentItem> realQuantities, string dataLine, out int itemNum, string internalEnd)
        {
            PosLineItem lineItem = new PosLineItem(PosLineItemType.Unset);
            try
            {
                lineItem.internalUTC = Convert.ToInt64(internalEnd.Replace(".", ""));
            }
            catch (Exception)
            {
                _logMessages.Add("Could not parse internal start time for line item: " + dataLine);
            }
            double number;
            // The unescaped dot matches any character, so a prefix such as 3. followed by a space
            // gives 3 after trimming.
            string itemNumRegex = @"^\s*\d+.\s";
            string codeRegex = @"\t\d+\t";
            string itemNumString = Regex.Match(dataLine, itemNumRegex).Value.Trim();

            itemNum = (int)(double.TryParse(itemNumString, out number) ? number : 0.0);

            // Everything before the first tab, the item number included, is removed; a line with
            // no tab makes IndexOf return -1, and Remove then throws ArgumentOutOfRangeException.
            int firstTab = dataLine.IndexOf('\t');
            dataLine = dataLine.Remove(0, firstTab);

            lineItem.amount = ExtractAmount(ref dataLine);
            lineItem.quantity = 1;
            lineItem.text = dataLine.Trim().Replace("\t"," ");

            // The code is read from dataLine after the amount is removed but while its tabs
            // remain; the first tab-bounded run of digits wins.
            if (Regex.IsMatch(dataLine, codeRegex))
            {
                string scanCode = Regex.Match(dataLine, codeRegex).Value;
                lineItem.code = Regex.Match(scanCode, @"\d+").Value;
            }

            // A zero amount counts as an item. extNum6 receives the amount parsed from this line,
            // before any pending quantity change below replaces it.
            if(lineItem.amount >= 0)
            {
                lineItem.SetLineItemType(PosLineItemType.Item);
                if (transaction.extNum6.HasValue)
                {
                    transaction.extNum6 += lineItem.amount;
                }
                else transaction.extNum6 = lineItem.amount;
            }
            else
            {
                // Negative lines without LOTTERY become discounts, and a LOTTO PAID line sets
                // extBool4 instead of adding a refund; the LOTTERY check ignores case, but LOTTO
                // PAID is matched case-sensitively.
                if(!lineItem.text.ToUpper().Contains("LOTTERY"))
                {
                    lineItem.SetLineItemType(PosLineItemType.Discount);
                    if(!lineItem.text.Contains("LOTTO PAID")) transaction.AddRefundAmount((double)lineItem.amount);
                    else
                    {
                        transaction.extBool4 = true;
                    }
                    
                }
                else
                {
                    // Negative lottery lines stay items and are not added to extNum6; only a
                    // scratch payout sets extBool4.
                    if (lineItem.text.ToUpper().Contains("LOTTERY SCRATCH PAYOUT"))
                    {
                        transaction.extBool4 = true;
                    }
                    lineItem.SetLineItemType(PosLineItemType.Item);
                }
            }

            // A pending quantity change reaches only the very next item, because it is cleared
            // here whether or not the text matched.
            if (changeQuantity != null)
            {
                if (lineItem.text == changeQuantity.text)
                {
                    lineItem.quantity = changeQuantity.quantity;
                    lineItem.amount = changeQuantity.amount;
                }
                changeQuantity = null;
            }

            // The tracked copy holds the final quantity and amount, so a later ChangeQuantity can
            // find it by description and old quantity.
            realQuantities.Add(new CurrentItem(lineItem.text, (double)lineItem.amount, (double)lineItem.quantity));

            return lineItem;
        }

        /// <summary>
        /// DateTime.Parse uses the current culture, and bad input throws.
        /// </summary>
        public long MakeDateTime(string dateTime)
        {
            return DateTime.Parse(dateTime).ToEpochMilliseconds();
        }
    }
}
