/*
 * Maps the seller running schema's tables to DataObject rows and gives the operation-type numbers
 * that pick a case's handler. Each class names its table and key column. DataObject builds its
 * SELECT, INSERT and DELETE from the public decimal?, string and DateTime? properties, so each
 * property name must match a column. The storage and history classes derive from SELLERCOMMODITY,
 * ROLEPRICE and APPROVED and change only the table, so a property added here becomes a column
 * there too. SELLERPROINST reads its approvals with a query on its own key, on the same
 * transaction.
 */
using System.Collections.Generic;
using System.Data.Common;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.Seller.Running.References
{
    /// <summary>
    /// Operation_Type_BaseValue of a seller case: the number of the handler that takes it.
    /// </summary>
    public enum SellerProinstBaseValueEnum
    {
        /// <summary>
        /// The tests find a handler class by appending this number to ProInst_, so renumbering a
        /// value means renaming its handler.
        /// </summary>
        UnMortgage = 500100,
        UnDeciceFreeze = 500200,
        /// <summary>
        /// In the tests, 500210 notes only role prices whose ROLEPRICE_NAME is "2000", 500220 only
        /// the others, and 500300 is the commodity change.
        /// </summary>
        UnDeciceFreezeAfterAmendLoan = 500210,
        UnDeciceFreezeAfterOrderTake = 500220,
        UnDistrain = 500300,
    }
}

namespace SuperMap.RealEstate.Seller.Running.Business
{
    /// <summary>
    /// SELLER_RUNNING.T_SELLERPROINST: the seller case of a workflow instance.
    /// </summary>
    public class SELLERPROINST : DataObject
    {
        public SELLERPROINST(DbTransaction Transaction) : base(Transaction) { }
        public SELLERPROINST(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_RUNNING.T_SELLERPROINST";
        /// <summary>
        /// Select and Delete filter on this column, and CopyFrom skips it when CopyKey is false.
        /// </summary>
        protected override string KeyName => "SELLERPROINST_ID";

        /// <summary>
        /// Nullable: an unset key is sent as DBNull, and "= NULL" matches no row, so Select then
        /// answers false.
        /// </summary>
        public decimal? SELLERPROINST_ID { get; set; }
        /// <summary>
        /// Links the case to its workflow instance; the lookup tests find a case by this column,
        /// not by the type.
        /// </summary>
        public decimal? PROINST_ID { get; set; }

        /// <summary>
        /// The case's approval records (APPROVED), read when asked for.
        /// </summary>
        public List<DataObject> ApprovedCollection =>
            new APPROVED(this).FillCollection("WHERE SELLERPROINST_ID = @p0", SELLERPROINST_ID);
    }

    /// <summary>
    /// SELLER_RUNNING.T_APPROVED: an approval record of a case.
    /// </summary>
    public class APPROVED : DataObject
    {
        public APPROVED(DbTransaction Transaction) : base(Transaction) { }
        public APPROVED(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_RUNNING.T_APPROVED";
        protected override string KeyName => "APPROVED_ID";

        public decimal? APPROVED_ID { get; set; }
        public decimal? SELLERPROINST_ID { get; set; }
    }

    /// <summary>
    /// SELLER_RUNNING.T_SELLERCOMMODITY: a staged commodity.
    /// </summary>
    public class SELLERCOMMODITY : DataObject
    {
        public SELLERCOMMODITY(DbTransaction Transaction) : base(Transaction) { }
        public SELLERCOMMODITY(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_RUNNING.T_SELLERCOMMODITY";
        protected override string KeyName => "SELLERCOMMODITY_ID";

        /// <summary>
        /// The change list names this id as a string; StageCase writes it with id.ToString().
        /// </summary>
        public decimal? SELLERCOMMODITY_ID { get; set; }
        /// <summary>
        /// Refers to SELLER_STORAGE.T_SELLERCOMMODITYTYPE; the commodity-change test expects the
        /// note to show the types' TYPE_NAME values, not these ids.
        /// </summary>
        public decimal? SELLERCOMMODITYTYPE_ID { get; set; }
        public string COMMODITY_NAME { get; set; }
        public string COMMODITY_BARCODE { get; set; }
        public string COMMODITY_UNIT { get; set; }
        public string COMMODITY_RULE { get; set; }
        public string COMMODITY_ORI { get; set; }
        public string COMMODITY_DESC { get; set; }
        /// <summary>
        /// Read converts the reader's value with Convert.ChangeType to DateTime, and DBNull to
        /// null; the tests expect it set to the current time in storage.
        /// </summary>
        public System.DateTime? ADDTIME { get; set; }
    }

    /// <summary>
    /// SELLER_RUNNING.T_ROLEPRICE: a staged role price of a commodity.
    /// </summary>
    public class ROLEPRICE : DataObject
    {
        public ROLEPRICE(DbTransaction Transaction) : base(Transaction) { }
        public ROLEPRICE(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_RUNNING.T_ROLEPRICE";
        protected override string KeyName => "ROLEPRICE_ID";

        public decimal? ROLEPRICE_ID { get; set; }
        /// <summary>
        /// Links the price to its commodity; deleting a case is expected to remove every price of
        /// each listed commodity.
        /// </summary>
        public decimal? SELLERCOMMODITY_ID { get; set; }
        /// <summary>
        /// A string; the tests compare it with "2000" to tell the purchase-price type from the
        /// sale-price type.
        /// </summary>
        public string ROLEPRICE_NAME { get; set; }
        public decimal? SUPPLIER_ID { get; set; }
        public string COMMODITY_CODE { get; set; }
        /// <summary>
        /// With the tests' Price(First = 1), BOXENTRY_COUNT is 1 and the eight amounts below, in
        /// this order, are 1 to 8.
        /// </summary>
        public decimal? BOXENTRY_COUNT { get; set; }
        public decimal? COMMODITY_BOXSELLPRICE { get; set; }
        public decimal? SELLTAXPRICE { get; set; }
        public decimal? SELLPRICE { get; set; }
        public decimal? SELLDUTY_PARAGRAPH { get; set; }
        public decimal? COMMODITY_BOXCOSTPRICE { get; set; }
        public decimal? COSTTAXPRICE { get; set; }
        public decimal? COSTPRICE { get; set; }
        public decimal? DUTY_PARAGRAPH { get; set; }
        /// <summary>
        /// Null on staged rows; only the history copy holds the dated note "&lt;now&gt;:…".
        /// </summary>
        public string ROLEPRICE_DESC { get; set; }
    }
}
