/*
 * Checks the data model's helpers: date round trips through epoch milliseconds, the lists in Data
 * that are created on first add, and PosLineItem's type name, tender flag and JSON shape.
 */
using System;
using System.Text.Json;
using PosTranslatorCommon.DataModel;
using PosTranslatorCommon.Util;
using Xunit;

namespace PosTranslatorCommon.Tests
{
    public class DataModelTests
    {
        [Fact]
        public void DatesMakeTheRoundTripThroughEpochMilliseconds()
        {
            // 10:05:00 UTC on 2020-12-14 is 1607940300 seconds after the epoch, hence
            // 1607940300000 milliseconds.
            DateTime utc = new DateTime(2020, 12, 14, 10, 5, 0, DateTimeKind.Utc);
            DateTime local = new DateTime(2020, 12, 14, 10, 5, 0, DateTimeKind.Local);

            Assert.Equal(1607940300000, utc.ToEpochMilliseconds());
            Assert.Equal(utc, DateTimeExtensions.EpochMillisecondsToDateTimeUtc(utc.ToEpochMilliseconds()));
            // The local converter must give back a local-kind time equal to the one that was
            // converted.
            Assert.Equal(local, DateTimeExtensions.EpochMillisecondsToDateTimeLocal(local.ToEpochMilliseconds()));
            // A stamp with no offset must give the same milliseconds as the UTC value, so
            // MakeDateTime is expected to read it as UTC.
            Assert.Equal(1607940300000, new Gilbarco().MakeDateTime("2020-12-14T10:05:00"));
        }

        [Fact]
        public void DataCreatesEachListOnFirstAdd()
        {
            Data data = new Data();
            // Each list stays null until its first add.
            Assert.Null(data.Products);
            Assert.Null(data.Tips);
            Assert.Null(data.Discounts);
            Assert.Null(data.Payments);

            Products product = new Products();
            Tips tip = new Tips();
            Discounts discount = new Discounts();
            Payments payment = new Payments();
            data.AddProduct(product);
            // Adding the same product twice keeps both entries; nothing removes duplicates.
            data.AddProduct(product);
            data.AddTip(tip);
            data.AddDiscount(discount);
            data.AddPayment(payment);

            // This is sequence equality, so both order and count matter.
            Assert.Equal(new[] { product, product }, data.Products);
            Assert.Same(tip, Assert.Single(data.Tips));
            Assert.Same(discount, Assert.Single(data.Discounts));
            Assert.Same(payment, Assert.Single(data.Payments));
        }

        [Fact]
        public void LineItemNamesItsTypeAndKnowsTenders()
        {
            PosLineItem cash = new PosLineItem(PosLineItemType.CashTender);
            // The type string is the enum name with a lower-case first letter.
            Assert.Equal("cashTender", cash.type);

            // These four types are tenders; the five listed below are not.
            foreach (var tender in new[] { PosLineItemType.CashTender, PosLineItemType.Check, PosLineItemType.NonCashTender, PosLineItemType.Reconcile })
                Assert.True(new PosLineItem(tender).IsTender);
            foreach (var other in new[] { PosLineItemType.SalesTotal, PosLineItemType.ChangeDue, PosLineItemType.Item, PosLineItemType.Command, PosLineItemType.Globalization })
                Assert.False(new PosLineItem(other).IsTender);

            // With default serializer options, the JSON must carry the lower-case type string but
            // neither the Type enum nor IsTender.
            string json = JsonSerializer.Serialize(cash);
            Assert.Contains("\"type\":\"cashTender\"", json);
            Assert.DoesNotContain("\"Type\"", json);
            Assert.DoesNotContain("IsTender", json);
        }
    }
}
