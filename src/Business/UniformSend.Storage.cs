using System.Data.Common;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.UniformSend.Storage.Business
{
    /// <summary>
    /// UNIFORMSEND_STORAGE.T_SUPPLIER: a supplier of the uniform distribution; GLOBAL_SHOW is its
    /// server-part code, MANDATORY_SELECT = 1 marks the one that gets that part's goods.
    /// </summary>
    public class SUPPLIER : DataObject
    {
        public SUPPLIER(DbTransaction Transaction) : base(Transaction) { }
        public SUPPLIER(DataObject Owner) : base(Owner) { }
        protected override string TableName => "UNIFORMSEND_STORAGE.T_SUPPLIER";
        protected override string KeyName => "SUPPLIER_ID";

        public decimal? SUPPLIER_ID { get; set; }
        public string GLOBAL_SHOW { get; set; }
        public decimal? MANDATORY_SELECT { get; set; }
    }

    /// <summary>
    /// UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE: the goods distributed automatically to a supplier.
    /// </summary>
    public class AUTOGOODSTYPE : DataObject
    {
        public AUTOGOODSTYPE(DbTransaction Transaction) : base(Transaction) { }
        public AUTOGOODSTYPE(DataObject Owner) : base(Owner) { }
        protected override string TableName => "UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE";
        protected override string KeyName => "AUTOGOODSTYPE_ID";
    }
}
