/*
 * Moves one seller workflow instance's commodity changes between the SELLER_RUNNING,
 * SELLER_STORAGE and SELLER_HISTORY schemas. The instance record given to the constructor is kept
 * in a field, and its SELLERPROINST_ID scopes the work. T_MODIFYFROMSTORAGE rows with TABLE_NAME
 * 'T_SELLERCOMMODITY' hold, in FIELD_VALUE, the ids of the commodities the instance touches.
 * PutInStorage archives stored role prices to history with a change description, replaces them
 * with the running ones, stamps the commodities, and copies the modification rows and the instance
 * record into storage. EndProcess and DeleteProcess instead remove the listed running rows, then
 * the modification rows, then the instance record.
 */
using System;
using System.Linq;

namespace SuperMap.RealEstate.Seller.Plugins
{
    /// <summary>
    /// Each action takes the workflow instance, which runs the raw SQL through ExecuteNonQuery and
    /// is passed to every business object created.
    /// </summary>
    public class ProInst_500210
    {
        /// <summary>
        /// Null when constructed with null; every public method checks it first and returns false
        /// with a message without touching the database.
        /// </summary>
        private SuperMap.RealEstate.Seller.Running.Business.SELLERPROINST _SELLERPROINST = null;

        public ProInst_500210(SuperMap.RealEstate.Seller.Running.Business.SELLERPROINST __SELLERPROINST)
        {
            _SELLERPROINST = __SELLERPROINST;
        }

        /// <summary>
        /// Reports failure only through the return value: any exception from the statements is
        /// caught and its message copied to ErrorString, so callers must check the bool.
        /// </summary>
        public bool EndProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Barcodes and role prices go before the commodity rows they refer to. All three
                // deletes run while this instance's T_MODIFYFROMSTORAGE rows still exist, because
                // each EXISTS subquery finds its commodity ids there, with FIELD_VALUE passed
                // through TO_NUMBER to compare with SELLERCOMMODITY_ID.
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // The id list can only be removed after the three deletes above; run earlier,
                // their subqueries would match nothing and the running rows would stay.
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // The instance record goes last, once nothing above still needs its id.
                _SELLERPROINST.Delete();

                return true;
            }
            catch (Exception x)
            {
                ErrorString = x.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike the other two methods this has no try/catch, so a database error propagates to
        /// the caller rather than landing in ErrorString; false only means the instance field was
        /// null.
        /// </summary>
        public bool PutInStorage(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";

            if (_SELLERPROINST == null)
            {
                ErrorString = "当前流程不存在";
                return false;
            }

            // Comma-joined ids of the commodities processed; for example, ids 5 then 9 give "5,9".
            // Used by the ADDTIME update after the loop.
            string COMMODITY_IDs = "";

            SuperMap.RealEstate.Seller.Running.Business.SELLERCOMMODITY _SELLERCOMMODITY = new Running.Business.SELLERCOMMODITY(WorkFlowProInst);
            // Loads the running commodities whose ids appear in this instance's
            // T_MODIFYFROMSTORAGE rows for T_SELLERCOMMODITY. For each one, its role prices are
            // archived first and then replaced.
            foreach (SuperMap.RealEstate.Seller.Running.Business.SELLERCOMMODITY __SELLERCOMMODITY in _SELLERCOMMODITY.FillCollection("WHERE SELLERCOMMODITY_ID IN (SELECT FIELD_VALUE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " +
                    _SELLERPROINST.SELLERPROINST_ID.ToString() + " AND TABLE_NAME = 'T_SELLERCOMMODITY')"))
            {
                COMMODITY_IDs += (COMMODITY_IDs == "" ? "" : ",") + __SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString();

                SuperMap.RealEstate.Seller.Running.Business.ROLEPRICE _ROLEPRICE = new Running.Business.ROLEPRICE(WorkFlowProInst);
                // For each running role price of the commodity, the stored row with the same
                // ROLEPRICE_ID is looked up; a running row with no stored counterpart produces no
                // history row here.
                foreach (SuperMap.RealEstate.Seller.Running.Business.ROLEPRICE __ROLEPRICE in _ROLEPRICE.FillCollection("WHERE SELLERCOMMODITY_ID = " + __SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString()))
                {
                    // Collects change fragments, each starting with a full-width comma; the comma
                    // in front of the first fragment is stripped before saving.
                    string _ROLEPRICE_DESC = "";

                    using (SuperMap.RealEstate.Seller.Storage.Business.ROLEPRICE _ROLEPRICE_OLD = new Storage.Business.ROLEPRICE(WorkFlowProInst))
                    {
                        _ROLEPRICE_OLD.ROLEPRICE_ID = __ROLEPRICE.ROLEPRICE_ID;
                        if (_ROLEPRICE_OLD.Select())
                        {
                            // A change description is built only for stored rows whose
                            // ROLEPRICE_NAME is "2000"; other rows are still archived below, but
                            // without a description.
                            if (_ROLEPRICE_OLD.ROLEPRICE_NAME == "2000")
                            {
                                if (__ROLEPRICE.SUPPLIER_ID != _ROLEPRICE_OLD.SUPPLIER_ID)
                                {
                                    SuperMap.RealEstate.Seller.Storage.Business.SUPPLIER _SUPPLIER_OLD = new Storage.Business.SUPPLIER(WorkFlowProInst);
                                    SuperMap.RealEstate.Seller.Storage.Business.SUPPLIER _SUPPLIER_NEW = new Storage.Business.SUPPLIER(WorkFlowProInst);

                                    // _SUPPLIER_OLD is loaded with the running row's supplier and
                                    // _SUPPLIER_NEW with the stored one, so the text reads from
                                    // the stored supplier's name to the running one's. If either
                                    // lookup fails, the supplier change is left out of the
                                    // description.
                                    if (_SUPPLIER_OLD.Select(__ROLEPRICE.SUPPLIER_ID) && _SUPPLIER_NEW.Select(_ROLEPRICE_OLD.SUPPLIER_ID))
                                    {
                                        _ROLEPRICE_DESC += "，供应商由" + _SUPPLIER_NEW.SUPPLIER_NAME + "变更为" + _SUPPLIER_OLD.SUPPLIER_NAME;
                                    }
                                }
                                // Each remaining check compares one field and, when it differs,
                                // appends the stored value followed by the running value.
                                if (__ROLEPRICE.COMMODITY_CODE != _ROLEPRICE_OLD.COMMODITY_CODE)
                                {
                                    _ROLEPRICE_DESC += "，商品编码由" + _ROLEPRICE_OLD.COMMODITY_CODE + "变更为" + __ROLEPRICE.COMMODITY_CODE;
                                }
                                if (__ROLEPRICE.DUTY_PARAGRAPH != _ROLEPRICE_OLD.DUTY_PARAGRAPH)
                                {
                                    _ROLEPRICE_DESC += "，进价税率由" + _ROLEPRICE_OLD.DUTY_PARAGRAPH.ToString() + "调整为" + __ROLEPRICE.DUTY_PARAGRAPH.ToString();
                                }
                                if (__ROLEPRICE.BOXENTRY_COUNT != _ROLEPRICE_OLD.BOXENTRY_COUNT)
                                {
                                    _ROLEPRICE_DESC += "，箱入数由" + _ROLEPRICE_OLD.BOXENTRY_COUNT.ToString() + "调整为" + __ROLEPRICE.BOXENTRY_COUNT.ToString();
                                }
                                if (__ROLEPRICE.COMMODITY_BOXCOSTPRICE != _ROLEPRICE_OLD.COMMODITY_BOXCOSTPRICE)
                                {
                                    _ROLEPRICE_DESC += "，箱进价由" + _ROLEPRICE_OLD.COMMODITY_BOXCOSTPRICE.ToString() + "调整为" + __ROLEPRICE.COMMODITY_BOXCOSTPRICE.ToString();
                                }
                                if (__ROLEPRICE.COSTTAXPRICE != _ROLEPRICE_OLD.COSTTAXPRICE)
                                {
                                    _ROLEPRICE_DESC += "，含税进价由" + _ROLEPRICE_OLD.COSTTAXPRICE.ToString() + "调整为" + __ROLEPRICE.COSTTAXPRICE.ToString();
                                }
                                if (__ROLEPRICE.COSTPRICE != _ROLEPRICE_OLD.COSTPRICE)
                                {
                                    _ROLEPRICE_DESC += "，除税进价由" + _ROLEPRICE_OLD.COSTPRICE.ToString() + "调整为" + __ROLEPRICE.COSTPRICE.ToString();
                                }
                            }

                            SuperMap.RealEstate.Seller.History.Business.ROLEPRICE _ROLEPRICE_HISTORY = new Seller.History.Business.ROLEPRICE(WorkFlowProInst);
                            // The history row copies the stored values before the replacement
                            // below, so history keeps the prices that are about to be overwritten.
                            _ROLEPRICE_HISTORY.CopyFrom(_ROLEPRICE_OLD, true);
                            // Length > 1 holds whenever any fragment was appended. Substring(1)
                            // drops the leading comma, so "，箱入数由6调整为12" is saved as the current
                            // time, a colon and "箱入数由6调整为12".
                            if (_ROLEPRICE_DESC.Length > 1)
                            {
                                _ROLEPRICE_HISTORY.ROLEPRICE_DESC = DateTime.Now.ToString() + ":" + _ROLEPRICE_DESC.Substring(1);
                            }
                            _ROLEPRICE_HISTORY.Insert();
                        }
                    }
                }

                // These three statements replace the commodity's stored prices in this order: keep
                // the stored rows that the loop above did not archive in history, clear storage,
                // then copy the running rows in. Inserting before the delete would remove the new
                // prices as well.
                WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_HISTORY.T_ROLEPRICE SELECT * 
                    FROM SELLER_STORAGE.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + __SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString() + @" AND NOT EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_ROLEPRICE B WHERE B.ROLEPRICE_ID = A.ROLEPRICE_ID AND B.SELLERCOMMODITY_ID = A.SELLERCOMMODITY_ID)");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_STORAGE.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + __SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString());
                WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_STORAGE.T_ROLEPRICE SELECT * 
                    FROM SELLER_RUNNING.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + __SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString());
            }

            // Marks each moved commodity in storage with the current database time. Skipped when
            // nothing was moved, since "IN ()" would be invalid SQL.
            if (COMMODITY_IDs != "")
                WorkFlowProInst.ExecuteNonQuery(@"UPDATE SELLER_STORAGE.T_SELLERCOMMODITY A SET ADDTIME = SYSDATE 
                WHERE SELLERCOMMODITY_ID IN (" + COMMODITY_IDs + ")");
            // Copies this instance's modification rows into the storage schema; the running copies
            // are left in place.
            WorkFlowProInst.ExecuteNonQuery(@"INSERT INTO SELLER_STORAGE.T_MODIFYFROMSTORAGE SELECT * 
                FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());

            // The instance record is copied into storage last; the running record is not deleted
            // here.
            SuperMap.RealEstate.Seller.Storage.Business.SELLERPROINST _STORAGE_SELLERPROINST = new Seller.Storage.Business.SELLERPROINST(WorkFlowProInst);
            _STORAGE_SELLERPROINST.CopyFrom(_SELLERPROINST, true);
            _STORAGE_SELLERPROINST.Insert();

            return true;
        }

        /// <summary>
        /// Performs the same deletions as EndProcess, statement for statement and in the same
        /// order, with the same exception handling.
        /// </summary>
        public bool DeleteProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Same ordering as in EndProcess: dependent rows first, the id list only after the
                // deletes that read it, and the instance record last.
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 
                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND 
                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery(@"DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                _SELLERPROINST.Delete();

                return true;
            }
            catch (Exception x)
            {
                ErrorString = x.Message;
                return false;
            }
        }
    }
}
