/*
 * Extends the shared properties into a full transaction header with place, type, devices, status,
 * counts, totals and flags, plus four child lists for products, tips, discounts and payments. Each
 * list starts null and is created on the first call to its Add method, so a transaction with no
 * entries of a kind keeps that list null and readers must check for null before iterating.
 */
using System;
using System.Collections.Generic;

namespace PosTranslatorCommon.DataModel
{
    public class Data : CommonProperties
    {
        public long? PlaceId;
        /// <summary>
        /// Place, start device and end device type names default to the text UNKNOWN rather than
        /// empty, unlike the other names here.
        /// </summary>
        public string PlaceName = "UNKNOWN";
        /// <summary>
        /// Non-nullable and starting at 0, so an unset type reads as 0 rather than null.
        /// </summary>
        public ulong TransactionTypeId = 0;
        public string TransactionTypeName = "";
        public long? StartPosDeviceId;
        public string StartPosDeviceName = "UNKNOWN";
        public long? EndPosDeviceTypeId;
        public string EndPosDeviceTypeName = "UNKNOWN";
        public long? StartSalesDayId;
        public long? EndSalesDayId;
        public double? DurationMinutes;

        public DateTimeOffset? VideoStartDateTime;
        public DateTimeOffset? VideoEndDateTime;

        public long? OwnedBy;
        public string OwnedByName = "";

        public int? StatusId;
        /// <summary>
        /// Status defaults to INCLUDED while StatusId stays null, so the two can disagree until
        /// both are set.
        /// </summary>
        public string Status = "INCLUDED";

        public int? Dishes;
        public int? Guests;

        public long? HallItemId;

        public int? ItemCount;

        public double? TotalGross;
        public double? TotalNet;
        public double? TotalTax;
        public double? TotalChange;
        public double? TotalDiscount;
        public double? TotalRefund;
        public double? TotalVoided;

        public string ResumedOriginalTransactionNo = "";

        public bool? IsSuspicious;
        public bool? IsResumed;
        public bool? IsSuspended;
        public bool? IsVoided;
        public bool? IsRefund;

        public string InvoiceNumber = "";
        public string TaxNumber = "";
        public bool IsTaxIncluded = false;

        public string Notes = "";

        public List<Products> Products;

        public void AddProduct(Products lineItem)
        {
            // Creates the list only when the first item arrives, so headers without products carry
            // no empty list.
            if (Products == null)
                Products = new List<Products>();

            // Items keep call order, and duplicates are kept because nothing checks for an equal
            // entry.
            Products.Add(lineItem);

            return;
        }

        public List<Tips> Tips;

        public void AddTip(Tips tip)
        {
            if (Tips == null)
                Tips = new List<Tips>();

            Tips.Add(tip);
        }

        public List<Discounts> Discounts;

        /// <summary>
        /// discounts are promotions, either split off of a Product or at the transaction header level
        /// </summary>
        /// <param name="discount"></param>
        public void AddDiscount(Discounts discount)
        {
            if (Discounts == null)
                Discounts = new List<Discounts>();

            Discounts.Add(discount);
        }

        public List<Payments> Payments;

        public void AddPayment(Payments payment)
        {
            if (Payments == null)
                Payments = new List<Payments>();

            Payments.Add(payment);
        }
    }
}
