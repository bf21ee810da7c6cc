/*
 * Maps the SELLER_STORAGE tables, where a stored case keeps its records, and the supplier and
 * commodity-type lookups. APPROVED, SELLERCOMMODITY and ROLEPRICE inherit the running classes'
 * columns and key and change only TableName, so CopyFrom between a running row and its stored
 * counterpart matches every column by name and type. SELLERPROINST is declared anew with the same
 * two columns as the running case. SUPPLIER and SELLERCOMMODITYTYPE give the names that the tests
 * expect in change notes.
 */
using System.Data.Common;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.Seller.Storage.Business
{
    /// <summary>
    /// SELLER_STORAGE.T_SELLERPROINST: a stored case record.
    /// </summary>
    public class SELLERPROINST : DataObject
    {
        public SELLERPROINST(DbTransaction Transaction) : base(Transaction) { }
        public SELLERPROINST(DataObject Owner) : base(Owner) { }
        /// <summary>
        /// Declared apart from the running class, so a column added to the running case does not
        /// appear here.
        /// </summary>
        protected override string TableName => "SELLER_STORAGE.T_SELLERPROINST";
        protected override string KeyName => "SELLERPROINST_ID";

        /// <summary>
        /// The tests expect the stored case to keep the running case's key and PROINST_ID.
        /// </summary>
        public decimal? SELLERPROINST_ID { get; set; }
        public decimal? PROINST_ID { get; set; }
    }

    /// <summary>
    /// SELLER_STORAGE.T_APPROVED: an archived approval record, with the running table's columns.
    /// </summary>
    public class APPROVED : Running.Business.APPROVED
    {
        public APPROVED(DbTransaction Transaction) : base(Transaction) { }
        public APPROVED(DataObject Owner) : base(Owner) { }
        /// <summary>
        /// Keeps the inherited key APPROVED_ID, so Delete removes a stored approval by its own id;
        /// storing twice is expected to replace 9011, not double it.
        /// </summary>
        protected override string TableName => "SELLER_STORAGE.T_APPROVED";
    }

    /// <summary>
    /// SELLER_STORAGE.T_SELLERCOMMODITY: a stored commodity, with the running table's columns.
    /// </summary>
    public class SELLERCOMMODITY : Running.Business.SELLERCOMMODITY
    {
        public SELLERCOMMODITY(DbTransaction Transaction) : base(Transaction) { }
        public SELLERCOMMODITY(DataObject Owner) : base(Owner) { }
        /// <summary>
        /// Keeps the key SELLERCOMMODITY_ID, so a stored commodity and its running row share one
        /// id.
        /// </summary>
        protected override string TableName => "SELLER_STORAGE.T_SELLERCOMMODITY";
    }

    /// <summary>
    /// SELLER_STORAGE.T_ROLEPRICE: a stored role price, with the running table's columns.
    /// </summary>
    public class ROLEPRICE : Running.Business.ROLEPRICE
    {
        public ROLEPRICE(DbTransaction Transaction) : base(Transaction) { }
        public ROLEPRICE(DataObject Owner) : base(Owner) { }
        /// <summary>
        /// Keeps the key ROLEPRICE_ID; the price tests expect running prices to take the place of
        /// stored rows with the same id.
        /// </summary>
        protected override string TableName => "SELLER_STORAGE.T_ROLEPRICE";
    }

    /// <summary>
    /// SELLER_STORAGE.T_SUPPLIER: a supplier.
    /// </summary>
    public class SUPPLIER : DataObject
    {
        public SUPPLIER(DbTransaction Transaction) : base(Transaction) { }
        public SUPPLIER(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_STORAGE.T_SUPPLIER";
        protected override string KeyName => "SUPPLIER_ID";

        public decimal? SUPPLIER_ID { get; set; }
        /// <summary>
        /// The price-change note names the old and new supplier by this; when the new supplier's
        /// row is missing, the tests expect that part of the note left out.
        /// </summary>
        public string SUPPLIER_NAME { get; set; }
    }

    /// <summary>
    /// SELLER_STORAGE.T_SELLERCOMMODITYTYPE: a commodity type.
    /// </summary>
    public class SELLERCOMMODITYTYPE : DataObject
    {
        public SELLERCOMMODITYTYPE(DbTransaction Transaction) : base(Transaction) { }
        public SELLERCOMMODITYTYPE(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_STORAGE.T_SELLERCOMMODITYTYPE";
        protected override string KeyName => "SELLERCOMMODITYTYPE_ID";

        public decimal? SELLERCOMMODITYTYPE_ID { get; set; }
        /// <summary>
        /// The commodity-change note names the old and new type by this column.
        /// </summary>
        public string TYPE_NAME { get; set; }
    }
}
