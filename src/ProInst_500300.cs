/*
 * Moves a seller commodity-change process between schemas. PutInStorage publishes the process's
 * staged commodity and multi-commodity rows from SELLER_RUNNING into SELLER_STORAGE, archiving the
 * storage versions it replaces into SELLER_HISTORY with a per-field change summary. EndProcess and
 * DeleteProcess run the same cleanup: they delete the running role prices, barcodes, commodities
 * and multi-commodity rows named by the process's T_MODIFYFROMSTORAGE rows, then those staging
 * rows and the process record. All three methods use the process record passed to the constructor,
 * key their queries on its SELLERPROINST_ID, and return false with a message when that record is
 * null.
 */
using System;
using System.Linq;
using System.Data;
using System.Configuration;
using SuperMap.RealEstate.Seller.Running.Business;
using SuperMap.RealEstate.Seller.Storage.Business;
using SuperMap.RealEstate.Seller.History.Business;
namespace SuperMap.RealEstate.Seller.Plugins
{
    public class ProInst_500300
    {
        /// <summary>
        /// Process record whose SELLERPROINST_ID keys every query here; each public method checks
        /// it for null before touching the database.
        /// </summary>
        private Running.Business.SELLERPROINST _SELLERPROINST = null;
        /// <summary>
        /// Takes the text before the first '|' of the UmiformCommodity app setting, so "12|34"
        /// gives "12", and a value with no '|' is used whole. A missing key makes ToString throw,
        /// so construction fails.
        /// </summary>
        protected string _SERVERPART_ID = System.Configuration.ConfigurationManager.AppSettings["UmiformCommodity"].ToString().Split('|')[0];
        public ProInst_500300(Running.Business.SELLERPROINST __SELLERPROINST)
        {
            _SELLERPROINST = __SELLERPROINST;
        }
        /// <summary>
        /// Any exception thrown during the cleanup is caught, and its message is returned in
        /// ErrorString together with false.
        /// </summary>
        public bool EndProcess(RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst,out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_SELLERPROINST == null) { ErrorString = "当前流程不存在"; return false; }
                //删除角色价格
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // These deletes find their rows only through the staging table, never through the
                // commodity table, so their order among themselves does not matter; each converts
                // the staged FIELD_VALUE text with TO_NUMBER.
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // Multi-commodity rows are matched by their own RTCOMMODITY_MULTI_ID under the
                // T_RTCOMMODITY_MULTI staging entries, not by commodity id.
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_RTCOMMODITY_MULTI A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.RTCOMMODITY_MULTI_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_RTCOMMODITY_MULTI' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // Staging rows must go last, because every delete above locates its targets
                // through them and would match nothing if they were removed first.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // The running process record itself is removed only after all its staged data is
                // gone.
                _SELLERPROINST.Delete();
                return true;
            }
            catch (Exception ex) { ErrorString = ex.Message; return false; }
        }
        /// <summary>
        /// Unlike the other two methods, this one has no try block, so a failing statement throws
        /// to the caller instead of setting ErrorString.
        /// </summary>
        public bool PutInStorage(RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            if (_SELLERPROINST == null) { ErrorString = "当前流程不存在"; return false; }
            // Archive the current live versions of the listed commodities before anything in
            // storage is touched; those with a staged row are archived by the loop below, with
            // their change summary.
            WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_HISTORY.T_SELLERCOMMODITY SELECT * 
                    FROM SELLER_STORAGE.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B 
                    WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND B.TABLE_NAME = 'T_SELLERCOMMODITY' AND 
                        B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + @") AND NOT EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_SELLERCOMMODITY C WHERE C.SELLERCOMMODITY_ID = A.SELLERCOMMODITY_ID)");
            // Comma-separated ids of the running commodities seen by the loop, for example "5,9",
            // reused below as the IN list that replaces those rows in storage.
            string _ScIds = "";
            // Loads the running commodities whose id appears among this process's staged
            // T_SELLERCOMMODITY values; a staged id with no running row is not in this set, so its
            // storage row is neither deleted nor replaced.
            foreach (Running.Business.SELLERCOMMODITY _SELLERCOMMODITY in new Running.Business.SELLERCOMMODITY(WorkFlowProInst).FillCollection("WHERE SELLERCOMMODITY_ID IN (SELECT FIELD_VALUE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + " AND TABLE_NAME = 'T_SELLERCOMMODITY')"))
            {
                string _DESCLOG = "";
                _ScIds += (_ScIds == "" ? "" : ",") + _SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString();
                using (SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITY _SELLERCOMMODITY_OLD = new SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITY(WorkFlowProInst))
                {
                    _SELLERCOMMODITY_OLD.SELLERCOMMODITY_ID = _SELLERCOMMODITY.SELLERCOMMODITY_ID;
                    // Only commodities that already exist in storage get a history row and change
                    // summary; a new commodity has no earlier version to archive.
                    if (_SELLERCOMMODITY_OLD.Select())//更新商品
                    {
                        if (_SELLERCOMMODITY.SELLERCOMMODITYTYPE_ID != _SELLERCOMMODITY_OLD.SELLERCOMMODITYTYPE_ID)
                        {
                            SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITYTYPE _SELLERCOMMODITYTYPE = new SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITYTYPE(WorkFlowProInst);
                            SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITYTYPE _SELLERCOMMODITYTYPE_OLD = new SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITYTYPE(WorkFlowProInst);
                            // A type change enters the summary only when both the new and the old
                            // type rows are found.
                            if (_SELLERCOMMODITYTYPE.Select(_SELLERCOMMODITY.SELLERCOMMODITYTYPE_ID) && _SELLERCOMMODITYTYPE_OLD.Select(_SELLERCOMMODITY_OLD.SELLERCOMMODITYTYPE_ID))
                                _DESCLOG += "，商品类型由" + _SELLERCOMMODITYTYPE_OLD.TYPE_NAME + "变更为" + _SELLERCOMMODITYTYPE.TYPE_NAME;

                        }
                        // Name and barcode are compared as they are, while unit, rule and origin
                        // below treat null and empty as equal, so a change from null to empty adds
                        // nothing.
                        if (_SELLERCOMMODITY.COMMODITY_NAME != _SELLERCOMMODITY_OLD.COMMODITY_NAME)
                        {
                            _DESCLOG += "，商品名称由" + _SELLERCOMMODITY_OLD.COMMODITY_NAME + "变更为" + _SELLERCOMMODITY.COMMODITY_NAME;
                        }
                        if (_SELLERCOMMODITY.COMMODITY_BARCODE != _SELLERCOMMODITY_OLD.COMMODITY_BARCODE)
                        {
                            _DESCLOG += "，商品条码由" + _SELLERCOMMODITY_OLD.COMMODITY_BARCODE + "变更为" + _SELLERCOMMODITY.COMMODITY_BARCODE;

                        }
                        if ((_SELLERCOMMODITY.COMMODITY_UNIT ?? "") != (_SELLERCOMMODITY_OLD.COMMODITY_UNIT ?? ""))
                        {
                            _DESCLOG += "，商品单位由" + _SELLERCOMMODITY_OLD.COMMODITY_UNIT + "变更为" + _SELLERCOMMODITY.COMMODITY_UNIT;
                        }
                        if ((_SELLERCOMMODITY.COMMODITY_RULE ?? "") != (_SELLERCOMMODITY_OLD.COMMODITY_RULE ?? ""))
                        {
                            _DESCLOG += "，商品规格由" + _SELLERCOMMODITY_OLD.COMMODITY_RULE + "变更为" + _SELLERCOMMODITY.COMMODITY_RULE;
                        }
                        if ((_SELLERCOMMODITY.COMMODITY_ORI ?? "") != (_SELLERCOMMODITY_OLD.COMMODITY_ORI ?? ""))
                        {
                            _DESCLOG += "，商品产地由" + _SELLERCOMMODITY_OLD.COMMODITY_ORI + "变更为" + _SELLERCOMMODITY.COMMODITY_ORI;
                        }
                        SuperMap.RealEstate.Seller.History.Business.SELLERCOMMODITY _SELLERCOMMODITY_OLD_LOG = new SuperMap.RealEstate.Seller.History.Business.SELLERCOMMODITY(WorkFlowProInst);
                        // The history row copies the storage version being replaced, not the new
                        // running one.
                        _SELLERCOMMODITY_OLD_LOG.CopyFrom(_SELLERCOMMODITY_OLD, true);//拷贝上一版本
                        // Each change text begins with a full-width comma, which Substring(1)
                        // removes. If only the name changed from X to Y, the description is the
                        // current time, a colon, then 商品名称由X变更为Y. When nothing differs,
                        // COMMODITY_DESC keeps whatever CopyFrom set.
                        if (!string.IsNullOrEmpty(_DESCLOG) && _DESCLOG.Length > 1)
                        {
                            _SELLERCOMMODITY_OLD_LOG.COMMODITY_DESC = DateTime.Now.ToString() + ":" + _DESCLOG.Substring(1);
                        }
                        // Inserted even when no field changed, so every storage version that gets
                        // replaced is archived.
                        _SELLERCOMMODITY_OLD_LOG.Insert();//插入商品日志表
                        _DESCLOG = "";
                    }
                }
            }
            // Skipped when no commodity is staged, since "IN ()" would be invalid SQL.
            if (_ScIds != "")
            {
                // The old storage rows are removed first so the INSERT ... SELECT * below does not
                // leave two rows per id; that copy depends on both tables having the same column
                // order.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_STORAGE.T_SELLERCOMMODITY WHERE SELLERCOMMODITY_ID IN (" + _ScIds + ")"); //先删除
                // ADDTIME is stamped on the running rows before the copy, so the new storage rows
                // carry the publish time.
                WorkFlowProInst.ExecuteNonQuery(@"UPDATE SELLER_RUNNING.T_SELLERCOMMODITY A SET ADDTIME = SYSDATE 
                    WHERE SELLERCOMMODITY_ID IN (" + _ScIds + ")");
                WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_STORAGE.T_SELLERCOMMODITY SELECT * 
                    FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE SELLERCOMMODITY_ID IN (" + _ScIds + ")");//进正式表

                // The existing storage multi-commodity rows of these commodities are archived to
                // history and then cleared, keyed by SELLERCOMMODITY_ID.
                WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_HISTORY.T_RTCOMMODITY_MULTI SELECT * 
                    FROM SELLER_STORAGE.T_RTCOMMODITY_MULTI A WHERE SELLERCOMMODITY_ID IN (" + _ScIds + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_STORAGE.T_RTCOMMODITY_MULTI A 
                    WHERE SELLERCOMMODITY_ID IN (" + _ScIds + ")");
            }
            // This runs even when no commodity is staged. Rows are copied by their own staged
            // RTCOMMODITY_MULTI_ID, so a multi row whose commodity was not staged is added without
            // that commodity's old storage rows being cleared.
            WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_STORAGE.T_RTCOMMODITY_MULTI SELECT * 
                FROM SELLER_RUNNING.T_RTCOMMODITY_MULTI A WHERE EXISTS(SELECT 1 FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B 
                WHERE A.RTCOMMODITY_MULTI_ID = TO_NUMBER(B.FIELD_VALUE) AND B.TABLE_NAME = 'T_RTCOMMODITY_MULTI' AND 
                    B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
            // The staging list and then the process record are copied into storage, and the
            // running copies of both are left in place.
            WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_STORAGE.T_MODIFYFROMSTORAGE 
                SELECT * FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
            Storage.Business.SELLERPROINST _SELLERPROINST_STORAGE = new SuperMap.RealEstate.Seller.Storage.Business.SELLERPROINST(WorkFlowProInst);
            _SELLERPROINST_STORAGE.CopyFrom(_SELLERPROINST, true);
            _SELLERPROINST_STORAGE.Insert();
            // Once the null check passes, this is the only return, so a call that does not throw
            // always reports true.
            return true;
        }

        /// <summary>
        /// Runs the same cleanup as EndProcess, statement for statement, with the same null check
        /// and error handling.
        /// </summary>
        public bool DeleteProcess(RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_SELLERPROINST == null) { ErrorString = "当前流程不存在"; return false; }
                //删除角色价格
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_RTCOMMODITY_MULTI A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.RTCOMMODITY_MULTI_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_RTCOMMODITY_MULTI' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                _SELLERPROINST.Delete();
                return true;
            }
            catch (Exception ex) { ErrorString = ex.Message; return false; }
        }
    }
}
