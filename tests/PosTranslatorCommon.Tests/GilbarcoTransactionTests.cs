/*
 * Translates hand-written records and checks the resulting transactions: numbers, types, totals,
 * times and line items of a sale and a refund. Further cases cover a lottery payout, quantity
 * changes before an item and to zero, and a suspended record without a TOTAL line.
 */
using System.Linq;
using PosTranslatorCommon.DataModel;
using Xunit;

namespace PosTranslatorCommon.Tests
{
    public class GilbarcoTransactionTests
    {
        [Fact]
        public void TranslatesSaleAndRefundRecords()
        {
            string[] refund =
            {
                "1607940400.000 TransactionNumber:\t1002\\n",
                "1607940400.100 Refund Transaction\\n",
                "1607940401.000 1.\tCOKE 20OZ\t-$1.99\\n",
                "1607940402.000 TOTAL\t-$1.99\\n",
                "1607940403.000 \\n",
            };

            // Both records arrive in one capture and come out in journal order.
            var records = Journal.Translate(Journal.Sale, refund);

            Assert.Equal(2, records.Count);
            Assert.Equal("2", records[0].terminalId);
            Assert.Equal("42", records[0].operatorId);
            PosTransaction sale = records[0].transaction;
            Assert.Equal(1001UL, sale.transactionNumber);
            Assert.Equal("Sale", sale.transactionTypeCode);
            Assert.Equal("Gilbarco", sale.protocolId);
            // 6.49 comes from the TOTAL line and matches 1.99 + 5.00 - 0.50 after the quantity
            // change.
            Assert.Equal(6.49, sale.amount);
            Assert.Equal(1607940300000, sale.externalStart);
            // The start is the first line's token 1607940300.100 and the end is the end marker's
            // 1607940308.000, both in milliseconds.
            Assert.Equal(1607940300100, sale.internalStartUTC);
            Assert.Equal(1607940308000, sale.internalEndUTC);
            // The time 10:05 on the EventTime line becomes 10.05.
            Assert.Equal(10.05, sale.extNum1);
            // 6.99 is 1.99 + 5.00, the corrected item amounts without the coupon; six decimals of
            // tolerance absorb floating-point error.
            Assert.Equal(6.99, sale.extNum6.Value, 6);
            // The coupon's negative amount is expected in refundAmount.
            Assert.Equal(-0.5, sale.refundAmount);
            // Twelve types in line order, with the negative coupon typed as a discount.
            Assert.Equal("text text text text item item text discount text text text text", string.Join(" ", sale.items.Select(i => i.type)));
            Assert.Equal(
                new (string, double?, double?)[] { ("COKE 20OZ", 1.99, 1), ("CHIPS", 5.00, 2), ("COUPON", -0.50, 1) },
                sale.items.Where(i => i.Type != PosLineItemType.Text).Select(i => (i.text, i.amount, i.quantity)));

            PosTransaction refunded = records[1].transaction;
            Assert.Equal("Refund", refunded.transactionTypeCode);
            // TOTAL -$1.99 is stored as a positive 1.99, while the refund amount keeps its sign.
            Assert.Equal(1.99, refunded.amount);
            Assert.Equal(-1.99, refunded.refundAmount);
            PosLineItem returned = refunded.items.Single(i => i.Type != PosLineItemType.Text);
            // A negative item in a refund is expected to be typed as a discount.
            Assert.Equal(PosLineItemType.Discount, returned.Type);
            Assert.Equal(-1.99, returned.amount);
        }

        [Fact]
        public void LotteryPayoutIsAnItemThatSetsExtBool4AndNoRefund()
        {
            var records = Journal.Translate(new[]
            {
                "1607940300.100 TransactionNumber:\t1003\\n",
                "1607940301.000 1.\tLOTTERY SCRATCH PAYOUT\t-$20.00\\n",
                "1607940302.000 TOTAL\t-$20.00\\n",
                "1607940303.000 \\n",
            });

            PosTransaction payout = records.Single().transaction;
            // items[0] is the TransactionNumber text line, so the payout sits at index 1; despite
            // its negative amount it stays an Item and leaves refundAmount null.
            Assert.Equal(PosLineItemType.Item, payout.items[1].Type);
            Assert.Equal(-20.00, payout.items[1].amount);
            Assert.True(payout.extBool4);
            Assert.Null(payout.refundAmount);
        }

        [Fact]
        public void QuantityChangeBeforeItsItemAppliesToThatItem()
        {
            var records = Journal.Translate(new[]
            {
                "1607940300.100 TransactionNumber:\t1004\\n",
                "1607940301.000 QUANTITY CHANGE:\t1.0\t2.0\tCHIPS\t$5.00\\n",
                "1607940302.000 1.\tCHIPS\t$2.50\\n",
                "1607940303.000 TOTAL\t$5.00\\n",
                "1607940304.000 \\n",
            });

            // The change from 1.0 to 2.0 at $5.00 comes before the CHIPS line, yet CHIPS still
            // gets quantity 2 and amount 5.00.
            PosLineItem chips = records.Single().transaction.items.Single(i => i.Type == PosLineItemType.Item);
            Assert.Equal("CHIPS", chips.text);
            Assert.Equal(2, chips.quantity);
            Assert.Equal(5.00, chips.amount);
        }

        [Fact]
        public void QuantityChangeToZeroTakesTheItemOutOfTheProductTotal()
        {
            var records = Journal.Translate(new[]
            {
                "1607940300.100 TransactionNumber:\t1006\\n",
                "1607940301.000 1.\tCOKE 20OZ\t$1.99\\n",
                "1607940302.000 2.\tCHIPS\t$2.50\\n",
                "1607940303.000 QUANTITY CHANGE:\t1.0\t0.0\tCHIPS\t$0.00\\n",
                "1607940304.000 TOTAL\t$1.99\\n",
                "1607940305.000 \\n",
            });

            // With CHIPS changed to quantity 0, extNum6 keeps only COKE's 1.99.
            Assert.Equal(1.99, records.Single().transaction.extNum6.Value, 6);
        }

        [Fact]
        public void SuspendedRecordWithoutTotalTakesTheRunningTotal()
        {
            var records = Journal.Translate(new[]
            {
                "1607940300.100 TransactionNumber:\t1005\\n",
                "1607940301.000 1.\tMILK 1GAL\t$3.49\\n",
                "1607940302.000 2.\tBREAD\t$2.29\\n",
                "1607940303.000 Transaction Suspended:\t2020-12-14T10:06:00\\n",
                "1607940304.000 \\n",
            });

            PosTransaction suspended = records.Single().transaction;
            Assert.Equal("Suspended", suspended.transactionTypeCode);
            // The suspension stamp 10:06:00 is 60 seconds after 10:05:00, so the value is
            // 1607940300000 + 60000.
            Assert.Equal(1607940360000, suspended.externalEnd);
            // There is no TOTAL line, so the amount is the running total 3.49 + 2.29 = 5.78.
            Assert.Equal(5.78, suspended.amount.Value, 6);
        }
    }
}
