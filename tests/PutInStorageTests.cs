/*
 * Tests PutInStorage for each operation type, called through SellerProinst on the test's own
 * rolled-back transaction. For 500100 the commodity, its prices, barcodes, multi-goods rows,
 * change list and case are expected in storage, along with auto-goods rows for this server part's
 * mandatory supplier. For 500200, 500210 and 500220 the running prices are expected to replace the
 * stored ones, each old price copied to history, and a dated note of the changed fields written
 * for the prices that the type covers. For 500300 the old commodity is expected in history with a
 * note of what changed, with its multi-goods rows replaced.
 */
using System.Configuration;
using Xunit;

namespace SuperMap.RealEstate.Seller.Plugins.Tests
{
    /// <summary>
    /// PutInStorage of each operation type, through SellerProinst as the host calls it.
    /// </summary>
    public class PutInStorageTests : CaseTest
    {
        const decimal Commodity = 9021;
        /// <summary>
        /// The part before the first '|' of the UmiformCommodity setting; if the key is missing,
        /// AppSettings returns null and Split throws when the class is first used, so every test
        /// here fails.
        /// </summary>
        static readonly string ServerPart = ConfigurationManager.AppSettings["UmiformCommodity"].Split('|')[0];

        /// <summary>
        /// A role price whose amounts run from First: COMMODITY_BOXSELLPRICE = First, SELLTAXPRICE
        /// = First + 1, SELLPRICE + 2, SELLDUTY_PARAGRAPH + 3, COMMODITY_BOXCOSTPRICE + 4,
        /// COSTTAXPRICE + 5, COSTPRICE + 6, DUTY_PARAGRAPH + 7; BOXENTRY_COUNT = First.
        /// </summary>
        void Price(string Schema, decimal Id, string Name, decimal Supplier, string Code, decimal First)
        {
            // Values follow the table's column order: id, commodity, name, supplier, code,
            // BOXENTRY_COUNT, then the eight amounts, then a null ROLEPRICE_DESC; with First = 11
            // the amounts are 11 to 18.
            Insert(Schema + ".T_ROLEPRICE", Id, Commodity, Name, Supplier, Code, First,
                First, First + 1, First + 2, First + 3, First + 4, First + 5, First + 6, First + 7, null);
        }

        /// <summary>
        /// A new plug-in per call, on this test's transaction.
        /// </summary>
        bool Store(int Type) => new SellerProinst().PutInStorage(WorkFlow(Type));

        [Fact]
        public void Listing_StoresCommodityWithItsRowsAndRegistersAutoGoods()
        {
            // The change list names the commodity and, below, multi-goods row 9041, hence the two
            // stored change-list rows expected later.
            StageCase(Commodity);
            Insert("SELLER_RUNNING.T_MODIFYFROMSTORAGE", CaseId, "T_RTCOMMODITY_MULTI", "9041");
            // Its barcode field holds "6901,6902", which matches HIGHWAY_STORAGE commodities 501
            // and 502 but not 503 ("6999"), so exactly two auto-goods rows are expected.
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", Commodity, 1, "矿泉水", "6901,6902", "瓶", "500ml", "杭州", null, null);
            Price("SELLER_RUNNING", 9031, "1000", 1, "C1", 1);
            Insert("SELLER_RUNNING.T_SELLERBARCODE", Commodity, "6901");
            Insert("SELLER_RUNNING.T_RTCOMMODITY_MULTI", 9041, Commodity);
            // Supplier 7 has this server part's code and MANDATORY_SELECT = 1.
            Insert("UNIFORMSEND_STORAGE.T_SUPPLIER", 7, ServerPart, 1);
            Insert("HIGHWAY_STORAGE.T_COMMODITY", 501, "6901", "矿泉水");
            Insert("HIGHWAY_STORAGE.T_COMMODITY", 502, "6902", "矿泉水整箱");
            Insert("HIGHWAY_STORAGE.T_COMMODITY", 503, "6999", "其他");

            Assert.True(Store(500100));

            Assert.Equal("矿泉水", Value("SELECT COMMODITY_NAME FROM SELLER_STORAGE.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID = @p0", Commodity));
            AssertNow(Value("SELECT ADDTIME FROM SELLER_STORAGE.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID = @p0", Commodity));
            Assert.Equal(1, Count("SELLER_STORAGE.T_ROLEPRICE", "ROLEPRICE_ID = @p0", 9031));
            Assert.Equal(1, Count("SELLER_STORAGE.T_SELLERBARCODE", "SELLERCOMMODITY_ID = @p0", Commodity));
            Assert.Equal(1, Count("SELLER_STORAGE.T_RTCOMMODITY_MULTI", "RTCOMMODITY_MULTI_ID = @p0", 9041));
            Assert.Equal(2, Count("SELLER_STORAGE.T_MODIFYFROMSTORAGE", "SELLERPROINST_ID = @p0", CaseId));
            Assert.Equal(1, Count("SELLER_STORAGE.T_SELLERPROINST", "SELLERPROINST_ID = @p0 AND PROINST_ID = @p1", CaseId, ProInstId));
            // Both rows go to supplier 7 with AUTOTYPE_ID null; the table-wide count of 2 shows
            // nothing else was added.
            Assert.Equal(2, Count("UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE", "SUPPLIER_ID = @p0 AND COMMODITY_ID IN (@p1, @p2) AND AUTOTYPE_ID IS NULL", 7, 501, 502));
            Assert.Equal(2, Count("UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE", "1 = 1"));
        }

        /// <summary>
        /// Rows is the expected count of auto-goods rows for commodity 501 after storing.
        /// </summary>
        [Theory]
        [InlineData("2002", 1, false, 0)] // the mandatory supplier of another server part
        [InlineData(null, 0, false, 0)]   // a supplier of this part that is not mandatory
        [InlineData(null, 1, true, 1)]    // already registered: nothing new
        public void Listing_RegistersAutoGoodsOnlyForThisPartsMandatorySupplierOnce(string Part, int Mandatory, bool Registered, long Rows)
        {
            StageCase(Commodity);
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", Commodity, 1, "矿泉水", "6901", null, null, null, null, null);
            // A null Part stands for this server part's code.
            Insert("UNIFORMSEND_STORAGE.T_SUPPLIER", 7, Part ?? ServerPart, Mandatory);
            Insert("HIGHWAY_STORAGE.T_COMMODITY", 501, "6901", "矿泉水");
            if (Registered)
                Insert("UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE", 1, null, null, null, 501, "6901", "矿泉水", 7);

            Assert.True(Store(500100));

            Assert.Equal(Rows, Count("UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE", "COMMODITY_ID = @p0", 501));
        }

        /// <summary>
        /// Commodity in running and storage; storage prices 9031 ("2000") and 9032 ("1000") from
        /// supplier 甲 with code C1 and amounts from 1; running prices 9031 ("2000") and 9032
        /// ("1001") from supplier 乙 with code C2 and amounts from 11, and 9033, which storage lacks;
        /// storage's 9034 has no running price.
        /// </summary>
        void StagePriceCase(bool NewSupplierKnown = true)
        {
            // 9031 is in both tables under "2000"; 9032 is renamed from "1000" to "1001"; 9033 is
            // only in running; 9034 is only in storage.
            StageCase(Commodity);
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", Commodity, 1, "矿泉水", "6901", null, null, null, null, null);
            Insert("SELLER_STORAGE.T_SELLERCOMMODITY", Commodity, 1, "矿泉水", "6901", null, null, null, null, null);
            Insert("SELLER_STORAGE.T_SUPPLIER", 1, "甲");
            if (NewSupplierKnown)
                Insert("SELLER_STORAGE.T_SUPPLIER", 2, "乙");
            // Stored amounts from 1: COMMODITY_BOXSELLPRICE 1, SELLTAXPRICE 2, SELLPRICE 3,
            // SELLDUTY_PARAGRAPH 4, COMMODITY_BOXCOSTPRICE 5, COSTTAXPRICE 6, COSTPRICE 7,
            // DUTY_PARAGRAPH 8.
            Price("SELLER_STORAGE", 9031, "2000", 1, "C1", 1);
            Price("SELLER_STORAGE", 9032, "1000", 1, "C1", 1);
            Price("SELLER_STORAGE", 9034, "1000", 1, "C1", 1);
            // Running amounts from 11, so every amount differs from storage by 10, and supplier
            // and code differ as well.
            Price("SELLER_RUNNING", 9031, "2000", 2, "C2", 11);
            Price("SELLER_RUNNING", 9032, "1001", 2, "C2", 11);
            Price("SELLER_RUNNING", 9033, "1000", 2, "C2", 11);
        }

        /// <summary>The dated note in history of a price, or null when it has none.</summary>
        object PriceNote(decimal Id) =>
            Value("SELECT ROLEPRICE_DESC FROM SELLER_HISTORY.T_ROLEPRICE WHERE ROLEPRICE_ID = @p0 AND ROLEPRICE_DESC IS NOT NULL", Id);

        /// <summary>
        /// Storage holds the running prices, each old one is in history once, a new price has no
        /// history, ADDTIME is set.
        /// </summary>
        void AssertPricesReplaced()
        {
            Assert.Equal(3, Count("SELLER_STORAGE.T_ROLEPRICE", "SELLERCOMMODITY_ID = @p0", Commodity));
            // SELLTAXPRICE 12 is 11 + 1, the running value: all three stored prices came from
            // running, from supplier 2.
            Assert.Equal(3, Count("SELLER_STORAGE.T_ROLEPRICE", "SUPPLIER_ID = @p0 AND SELLTAXPRICE = @p1", 2, 12));
            // SELLTAXPRICE 2 is 1 + 1, the old stored value kept in history.
            Assert.Equal(1, Count("SELLER_HISTORY.T_ROLEPRICE", "ROLEPRICE_ID = @p0 AND SELLTAXPRICE = @p1", 9031, 2));
            Assert.Equal(1, Count("SELLER_HISTORY.T_ROLEPRICE", "ROLEPRICE_ID = @p0 AND SELLTAXPRICE = @p1", 9032, 2));
            // 9034 has no running price but is still moved to history.
            Assert.Equal(1, Count("SELLER_HISTORY.T_ROLEPRICE", "ROLEPRICE_ID = @p0 AND SELLTAXPRICE = @p1", 9034, 2));
            Assert.Equal(3, Count("SELLER_HISTORY.T_ROLEPRICE", "SELLERCOMMODITY_ID = @p0", Commodity));
            // 9033 had no stored row, so it leaves no history.
            Assert.Equal(0, Count("SELLER_HISTORY.T_ROLEPRICE", "ROLEPRICE_ID = @p0", 9033));
            AssertNow(Value("SELECT ADDTIME FROM SELLER_STORAGE.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID = @p0", Commodity));
            // One change-list row: the case lists only the commodity.
            Assert.Equal(1, Count("SELLER_STORAGE.T_MODIFYFROMSTORAGE", "SELLERPROINST_ID = @p0", CaseId));
            Assert.Equal(1, Count("SELLER_STORAGE.T_SELLERPROINST", "SELLERPROINST_ID = @p0", CaseId));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // the new supplier is not found: no word of the supplier
        public void PriceChange_NotesEachChangedPriceAndReplacesStoragePrices(bool NewSupplierKnown)
        {
            StagePriceCase(NewSupplierKnown);

            Assert.True(Store(500200));

            AssertPricesReplaced();
            // Pairs 1.00→11.00, 2.00→12.00, 4.00→14.00, 5.00→15.00, 6.00→16.00 and 8.00→18.00 are
            // COMMODITY_BOXSELLPRICE, SELLTAXPRICE, SELLDUTY_PARAGRAPH, COMMODITY_BOXCOSTPRICE,
            // COSTTAXPRICE and DUTY_PARAGRAPH; SELLPRICE (3) and COSTPRICE (7) are not noted, and
            // the supplier part appears only when supplier 2 is found.
            AssertDatedNote((NewSupplierKnown ? "供应商由甲变更为乙，" : "") + "商品原价由1.00调整为11.00，零售价格由2.00调整为12.00，" +
                "售价税率由4.00调整为14.00，商品运费由5.00调整为15.00，商品成本由6.00调整为16.00，成本税率由8.00调整为18.00", PriceNote(9031));
        }

        [Fact]
        public void PurchasePriceChange_NotesOnlyPrices2000()
        {
            StagePriceCase();

            Assert.True(Store(500210));

            AssertPricesReplaced();
            // Only 9031 ("2000") is noted: supplier, code C1→C2, DUTY_PARAGRAPH 8.00→18.00,
            // BOXENTRY_COUNT 1→11 without decimals, then the cost amounts 5→15, 6→16, 7→17.
            AssertDatedNote("供应商由甲变更为乙，商品编码由C1变更为C2，进价税率由8.00调整为18.00，箱入数由1调整为11，" +
                "箱进价由5.00调整为15.00，含税进价由6.00调整为16.00，除税进价由7.00调整为17.00", PriceNote(9031));
            // 9032 is still copied to history, but without a note.
            Assert.Null(PriceNote(9032));
        }

        [Fact]
        public void SalePriceChange_NotesOnlyPricesOtherThan2000()
        {
            StagePriceCase();

            Assert.True(Store(500220));

            AssertPricesReplaced();
            // 9032's name change 1000→1001 comes first, then SELLDUTY_PARAGRAPH 4→14,
            // BOXENTRY_COUNT 1→11, and the sale amounts 1→11, 2→12, 3→13.
            AssertDatedNote("价格类型由1000调整为1001，售价税率由4.00调整为14.00，箱入数由1调整为11，" +
                "箱售价由1.00调整为11.00，含税售价由2.00调整为12.00，除税售价由3.00调整为13.00", PriceNote(9032));
            Assert.Null(PriceNote(9031));
        }

        [Fact]
        public void CommodityChange_KeepsOldCommodityWithNoteAndReplacesCommodityAndMultiGoods()
        {
            // 9022 is listed and stored but has no running row.
            StageCase(Commodity, 9022); // 9022: listed, in storage, not staged
            Insert("SELLER_RUNNING.T_MODIFYFROMSTORAGE", CaseId, "T_RTCOMMODITY_MULTI", "9042");
            Insert("SELLER_STORAGE.T_SELLERCOMMODITY", 9022, 1, "另一", "6903", null, null, null, null, null);
            Insert("SELLER_STORAGE.T_SELLERCOMMODITYTYPE", 1, "饮料");
            Insert("SELLER_STORAGE.T_SELLERCOMMODITYTYPE", 2, "食品");
            // The old row carries a description of its own, which the dated note takes the place
            // of in history.
            Insert("SELLER_STORAGE.T_SELLERCOMMODITY", Commodity, 1, "旧名", "6901", "瓶", "500ml", "杭州", "旧版", null);
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", Commodity, 2, "新名", "6902", "箱", "550ml", "宁波", null, null);
            Insert("SELLER_STORAGE.T_RTCOMMODITY_MULTI", 9041, Commodity);
            Insert("SELLER_RUNNING.T_RTCOMMODITY_MULTI", 9042, Commodity);

            Assert.True(Store(500300));

            Assert.Equal(1, Count("SELLER_HISTORY.T_SELLERCOMMODITY", "SELLERCOMMODITY_ID = @p0", Commodity));
            // Type by TYPE_NAME, then name, barcode, unit, rule and origin, each old→new, in this
            // order.
            AssertDatedNote("商品类型由饮料变更为食品，商品名称由旧名变更为新名，商品条码由6901变更为6902，商品单位由瓶变更为箱，" +
                "商品规格由500ml变更为550ml，商品产地由杭州变更为宁波",
                Value("SELECT COMMODITY_DESC FROM SELLER_HISTORY.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID = @p0 AND COMMODITY_NAME = @p1", Commodity, "旧名"));
            // 9022 goes to history although nothing of it is staged in running.
            Assert.Equal(1, Count("SELLER_HISTORY.T_SELLERCOMMODITY", "SELLERCOMMODITY_ID = @p0", 9022));
            Assert.Equal("新名", Value("SELECT COMMODITY_NAME FROM SELLER_STORAGE.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID = @p0", Commodity));
            AssertNow(Value("SELECT ADDTIME FROM SELLER_STORAGE.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID = @p0", Commodity));
            Assert.Equal(1, Count("SELLER_HISTORY.T_RTCOMMODITY_MULTI", "RTCOMMODITY_MULTI_ID = @p0", 9041));
            // Only running row 9042 remains in storage; stored row 9041 has moved to history.
            Assert.Equal(9042m, Value("SELECT RTCOMMODITY_MULTI_ID FROM SELLER_STORAGE.T_RTCOMMODITY_MULTI WHERE SELLERCOMMODITY_ID = @p0", Commodity));
            Assert.Equal(1, Count("SELLER_STORAGE.T_RTCOMMODITY_MULTI", "SELLERCOMMODITY_ID = @p0", Commodity));
            Assert.Equal(1, Count("SELLER_STORAGE.T_SELLERPROINST", "SELLERPROINST_ID = @p0", CaseId));
        }

        [Fact]
        public void CommodityChange_TakesNullUnitRuleOrOriginForEmpty()
        {
            StageCase(Commodity);
            // Stored unit null, rule "", origin null; the running row below has unit "", rule
            // null, origin "".
            Insert("SELLER_STORAGE.T_SELLERCOMMODITY", Commodity, 1, "矿泉水", "6901", null, "", null, "旧版", null);
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", Commodity, 1, "矿泉水", "6901", "", null, "", null, null);

            Assert.True(Store(500300));

            // With empty read as null every field is unchanged, so no note is written and the old
            // description stays.
            Assert.Equal(1, Count("SELLER_HISTORY.T_SELLERCOMMODITY", "SELLERCOMMODITY_ID = @p0 AND COMMODITY_DESC = @p1", Commodity, "旧版"));
        }

        [Theory]
        [InlineData(500210)]
        [InlineData(500300)] // only a multi-goods row: it is stored
        public void NoCommodityStaged_StoresTheRestOfTheCase(int Type)
        {
            // The change list names no commodity, only a multi-goods row.
            StageCase();
            Insert("SELLER_RUNNING.T_MODIFYFROMSTORAGE", CaseId, "T_RTCOMMODITY_MULTI", "9042");
            Insert("SELLER_RUNNING.T_RTCOMMODITY_MULTI", 9042, Commodity);

            Assert.True(Store(Type));

            // Only 500300 stores the multi-goods row; 500210 leaves it out.
            Assert.Equal(Type == 500300 ? 1 : 0, Count("SELLER_STORAGE.T_RTCOMMODITY_MULTI", "RTCOMMODITY_MULTI_ID = @p0", 9042));
            Assert.Equal(1, Count("SELLER_STORAGE.T_MODIFYFROMSTORAGE", "SELLERPROINST_ID = @p0", CaseId));
            Assert.Equal(1, Count("SELLER_STORAGE.T_SELLERPROINST", "SELLERPROINST_ID = @p0", CaseId));
        }

        [Fact]
        public void Approvals_AreArchivedOnStoreAndReplacedNeverDoubled()
        {
            StageCase();
            Insert("SELLER_RUNNING.T_APPROVED", 9011, CaseId);
            Insert("SELLER_RUNNING.T_APPROVED", 9012, CaseId);
            // Storage already holds approval 9011, under case 1.
            Insert("SELLER_STORAGE.T_APPROVED", 9011, 1);
            SellerProinst plugin = new SellerProinst();

            Assert.True(plugin.PutInStorage(WorkFlow(500200)));
            AssertApprovalsArchivedOnce();

            // Storing the common records a second time, directly, must not double any approval.
            plugin.PutInStorageCommonInfo(ProInstHelper.GetPropertyProinst(WorkFlow(500200)));
            AssertApprovalsArchivedOnce();
        }

        /// <summary>Both approvals of the case in storage, 9011 replaced, none doubled.</summary>
        void AssertApprovalsArchivedOnce()
        {
            // 9011 now belongs to CaseId: the stored row was replaced, not kept beside the new
            // one.
            Assert.Equal(1, Count("SELLER_STORAGE.T_APPROVED", "APPROVED_ID = @p0 AND SELLERPROINST_ID = @p1", 9011, CaseId));
            Assert.Equal(1, Count("SELLER_STORAGE.T_APPROVED", "APPROVED_ID = @p0 AND SELLERPROINST_ID = @p1", 9012, CaseId));
            // Two approval rows in the whole table: none left over or doubled.
            Assert.Equal(2, Count("SELLER_STORAGE.T_APPROVED", "1 = 1"));
        }
    }
}
