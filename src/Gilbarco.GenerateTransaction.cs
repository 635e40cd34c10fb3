/*
 * Turns one journal record into either a transaction or a clock record, and appends it to the
 * caller's lists. Each line is a time token, a space and some text. The tokens set the internal
 * start and end times. Numbered item lines become line items and add to a running total, and
 * quantity-change lines correct the per-item figures held in realQuantities. Every other line
 * becomes a text line, and its prefix can set the type, total or event time. After the loop, item
 * lines take their corrected figures, and the running total stands in for a missing TOTAL.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PosTranslatorCommon.DataModel;
using PosTranslatorCommon.Util;

namespace PosTranslatorCommon
{
    public partial class Gilbarco
    {
        /// <summary>
        /// Translates one record, end marker included, into a transaction; a record with a
        /// "Clock In" or "Clock Out" line gives a clock record instead.
        /// </summary>
        private void GenerateTransaction(List<string> oneRecord, List<SLCloudPosTransaction> transactions, List<ClockInClockOut> clocks)
        {
            PosTransaction transaction = new PosTransaction();
            // ChangeQuantity hands out a pending quantity change here, and CreateNewLineItem takes
            // it by ref, so a change logged before its item can still land on that item.
            PosLineItem changeQuantity = null;
            List<CurrentItem> realQuantities = new List<CurrentItem>();
            List<PosLineItem> itemLines = new List<PosLineItem>();
            // This is the sum of item amounts as first printed, adjusted through ChangeQuantity;
            // it becomes the amount only when no TOTAL line appears.
            double runningTotal = 0;
            string clockType = null;

            string transNumId = GetTransNumId(oneRecord);
            // An empty or missing number leaves transactionNumber unset; non-numeric text makes
            // Convert.ToUInt64 throw.
            if (!string.IsNullOrEmpty(transNumId)) transaction.transactionNumber = Convert.ToUInt64(transNumId);
            // This is the default type; a later Refund, Suspended, Resumed or No Sale line
            // overwrites it, and the last such line wins.
            transaction.transactionTypeCode = "Sale";
            transaction.protocolId = Protocol;
            // The value is assigned to a member, not a local, so each record overwrites the
            // terminal of the one before.
            terminalId = GetTerminalId(oneRecord);

            foreach (var line in oneRecord)
            {
                // A line with no space has no time token and contributes nothing.
                if (!line.Contains(" ")) continue;

                // Splits at the first space: "1607940301.000 1.\tCOKE 20OZ\t$1.99\\n" gives the
                // token "1607940301.000" and the text "1.\tCOKE 20OZ\t$1.99\\n".
                string internalEnd = line.Substring(0, line.IndexOf(' '));
                string dataline = line.Substring(line.IndexOf(' ') + 1);

                // Dropping the dot turns seconds with three decimals into milliseconds, so
                // "1607940300.100" becomes 1607940300100; anything other than digits and a dot
                // makes Convert.ToInt64 throw.
                long internalUTC = Convert.ToInt64(internalEnd.Replace(".", ""));
                // The start comes from the first timed line and the end from the last, so the end
                // marker line still sets internalEndUTC before it is skipped.
                if (!transaction.internalStartUTC.HasValue) transaction.internalStartUTC = internalUTC;
                transaction.internalEndUTC = internalUTC;

                if (dataline == "\\n") continue;

                // Numbered item lines such as "2.\tCHIPS\t$2.50" become line items and skip the
                // text-line step at the bottom of the loop.
                if (Regex.IsMatch(dataline, @"^\s*\d+.\s"))
                {
                    PosLineItem lineItem = CreateNewLineItem(ref transaction, ref changeQuantity, ref realQuantities, dataline, out _, internalEnd);
                    transaction.AddLineItem(lineItem);
                    itemLines.Add(lineItem);
                    // The amount must already be set here, because casting a null amount throws.
                    runningTotal += (double)lineItem.amount;
                    continue;
                }

                if (dataline.StartsWith("QUANTITY CHANGE:"))
                {
                    // ChangeQuantity corrects runningTotal and realQuantities, and hands out
                    // changeQuantity for CreateNewLineItem to use on a following item.
                    ChangeQuantity(ref transaction, ref runningTotal, ref realQuantities, out changeQuantity, dataline, internalEnd);
                    continue;
                }

                // Only the first matching prefix counts for a line, and every line that reaches
                // this chain, matched or not, is then stored as a text line.
                if (dataline.StartsWith("EventTime:"))
                {
                    string eventTime = GetDateTime(dataline);
                    // In the tests, "2020-12-14T10:05:00" gives externalStart 1607940300000 and
                    // extNum1 10.05.
                    transaction.externalStart = MakeDateTime(eventTime);
                    transaction.extNum1 = FormatStartTimeFromDate(eventTime);
                }
                else if (dataline.StartsWith("TOTAL")) transaction.amount = ExtractPositiveAmount(dataline);
                else if (dataline.StartsWith("Refund Transaction")) transaction.transactionTypeCode = "Refund";
                else if (dataline.StartsWith("Transaction Suspended:"))
                {
                    transaction.transactionTypeCode = "Suspended";
                    // A suspended record takes its end time from the suspension stamp; no other
                    // line sets externalEnd here.
                    transaction.externalEnd = MakeDateTime(GetDateTime(dataline));
                }
                else if (dataline.StartsWith("Transaction Resumed:")) transaction.transactionTypeCode = "Resumed";
                else if (dataline.StartsWith("No Sale")) transaction.transactionTypeCode = "NoSale";
                else if (dataline.StartsWith("Clock In")) clockType = "Clock In";
                else if (dataline.StartsWith("Clock Out")) clockType = "Clock Out";

                AddTextLine(ref transaction, dataline, internalEnd);
            }

            // A clock line turns the whole record into a clock record: the transaction built so
            // far is dropped, and nothing is added to transactions.
            if (clockType != null)
            {
                ClockInClockOut clock = new ClockInClockOut();
                clock.operatorId = GetOperator(oneRecord);
                clock.type = clockType;
                clock.source = Source;

                // The clock time comes from the EventTime line; a clock-in sets only starttime,
                // and a clock-out sets only endtime.
                DateTime clockTime = DateTimeExtensions.EpochMillisecondsToDateTimeUtc(transaction.externalStart);
                if (clockType == "Clock In") clock.starttime = clockTime;
                else clock.endtime = clockTime;

                clocks.Add(clock);
                return;
            }

            // Quantity changes update realQuantities, which holds one entry per item line in order.
            for (int i = 0; i < itemLines.Count; i++)
            {
                // Replaces each item's printed figures with the corrected ones; for example, CHIPS
                // printed at $2.50 and changed to 2.0 at $5.00 ends as quantity 2, amount 5.00.
                // realQuantities needs at least as many entries as itemLines.
                itemLines[i].quantity = realQuantities[i].quantity;
                itemLines[i].amount = realQuantities[i].amount;
            }

            // For example, a suspended record with items at 3.49 and 2.29 and no TOTAL line gets
            // 5.78.
            if (!transaction.amount.HasValue) transaction.amount = runningTotal;

            SLCloudPosTransaction slCloudTransaction = new SLCloudPosTransaction();
            slCloudTransaction.transaction = transaction;
            slCloudTransaction.terminalId = terminalId;
            slCloudTransaction.operatorId = GetOperator(oneRecord);
            transactions.Add(slCloudTransaction);
        }
    }
}
