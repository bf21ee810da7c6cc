using System.Data.Common;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.Seller.History.Business
{
    /// <summary>
    /// SELLER_HISTORY.T_ROLEPRICE: a replaced role price; ROLEPRICE_DESC notes what replaced it.
    /// </summary>
    public class ROLEPRICE : Running.Business.ROLEPRICE
    {
        public ROLEPRICE(DbTransaction Transaction) : base(Transaction) { }
        public ROLEPRICE(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_HISTORY.T_ROLEPRICE";
    }

    /// <summary>
    /// SELLER_HISTORY.T_SELLERCOMMODITY: a replaced commodity; COMMODITY_DESC notes what replaced it.
    /// </summary>
    public class SELLERCOMMODITY : Running.Business.SELLERCOMMODITY
    {
        public SELLERCOMMODITY(DbTransaction Transaction) : base(Transaction) { }
        public SELLERCOMMODITY(DataObject Owner) : base(Owner) { }
        protected override string TableName => "SELLER_HISTORY.T_SELLERCOMMODITY";
    }
}
