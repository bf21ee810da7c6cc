/*
 * Clears or publishes the staged commodity changes of one seller process instance. The staged rows
 * sit in the SELLER_RUNNING schema, and each instance's rows are listed in T_MODIFYFROMSTORAGE.
 * EndProcess and DeleteProcess run the same statements: they delete the listed barcode, price and
 * commodity rows, then the list, then the instance record. PutInStorage replaces each listed
 * commodity's SELLER_STORAGE prices with the running ones, archiving the old prices into
 * SELLER_HISTORY with a change note, and then copies the list and the instance record into
 * storage. Every method reads the instance passed to the constructor and sends all SQL through the
 * WorkFlowProInst argument.
 */
using System;
using SuperMap.RealEstate.Seller.Storage;
using SuperMap.RealEstate.Seller.Storage.Business;
using SuperMap.RealEstate.Seller.Plugins;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.Seller.Plugins
{
    public class ProInst_500200
    {

        /// <summary>
        /// Running-schema instance record whose SELLERPROINST_ID selects the list rows; each public
        /// method returns false with an error text when it is null.
        /// </summary>
        private SuperMap.RealEstate.Seller.Running.Business.SELLERPROINST _SELLERPROINST = null;
        /// <summary>
        /// Keeps the given instance without checking it, so a null surfaces only when a method is
        /// called.
        /// </summary>
        public ProInst_500200(SuperMap.RealEstate.Seller.Running.Business.SELLERPROINST __SELLERPROINST)
        {
            _SELLERPROINST = __SELLERPROINST;
        }
        /// <summary>
        /// Returns true once the staged rows and the instance record are deleted, and returns false
        /// with ErrorString set when the instance is missing or a statement throws.
        /// </summary>
        public bool EndProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            // The barcode, price and commodity deletes find their rows through EXISTS on the list
            // table, so the list has to be deleted after them or they would match nothing.
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                //					'删除条码表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 " +
                    "                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                    "                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //					'删除价格表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 " +
                    "                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                    "                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //					'删除商品表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 " +
                    "                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                    "                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //					'删除清单表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // Runs only after every SQL statement above has succeeded, because an exception
                // jumps straight to the catch block.
                _SELLERPROINST.Delete();
                return true;
            }
            catch (Exception eError)
            {
                // Only the exception message is returned, so statements that already ran before
                // the failure are not reported.
                ErrorString = eError.Message;
                return false;
            }
        }


        /// <summary>
        /// Unlike the other two methods it has no try block, so a failing statement throws to the
        /// caller instead of filling ErrorString.
        /// </summary>
        public bool PutInStorage(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            if (_SELLERPROINST == null)
            {
                ErrorString = "当前流程不存在";
                return false;
            }
            string COMIDs = "";
            // Empty row object used only to run FillCollection for the running commodities.
            Seller.Running.Business.SELLERCOMMODITY tSELLERCOMMODITY = new Seller.Running.Business.SELLERCOMMODITY(WorkFlowProInst);
            // Picks the running commodities whose ids appear as FIELD_VALUE in this instance's
            // list rows with TABLE_NAME T_SELLERCOMMODITY.
            foreach (Seller.Running.Business.SELLERCOMMODITY mSELLERCOMMODITY in tSELLERCOMMODITY.FillCollection("WHERE SELLERCOMMODITY_ID IN (SELECT FIELD_VALUE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + " AND TABLE_NAME = 'T_SELLERCOMMODITY')"))
            {
                // Builds a comma-separated id list for the later UPDATE, for example ids 7 and
                // then 12 give "7" and then "7,12".
                COMIDs = COMIDs + (COMIDs == "" ? "" : ",") + mSELLERCOMMODITY.SELLERCOMMODITY_ID.ToString();
                Seller.Running.Business.ROLEPRICE mROLEPRICE = new Seller.Running.Business.ROLEPRICE(WorkFlowProInst);
                foreach (Seller.Running.Business.ROLEPRICE mROLEPRICE1 in mROLEPRICE.FillCollection("WHERE SELLERCOMMODITY_ID = " + mSELLERCOMMODITY.SELLERCOMMODITY_ID.ToString()))
                {
                    //insert() into 变动表
                    string mRemark = "";
                    // Looks up the storage price with the same ROLEPRICE_ID; when Select finds
                    // none the price is new and no history row is written for it here.
                    using (Seller.Storage.Business.ROLEPRICE mROLEPRICE2S = new Seller.Storage.Business.ROLEPRICE(WorkFlowProInst))
                    {
                        mROLEPRICE2S.ROLEPRICE_ID = mROLEPRICE1.ROLEPRICE_ID;
                        if (mROLEPRICE2S.Select())
                        {
                            if (mROLEPRICE1.SUPPLIER_ID != mROLEPRICE2S.SUPPLIER_ID)
                            {
                                Seller.Storage.Business.SUPPLIER mSUPPLIERNEW = new Seller.Storage.Business.SUPPLIER(WorkFlowProInst);
                                Seller.Storage.Business.SUPPLIER mSUPPLIEROLD = new Seller.Storage.Business.SUPPLIER(WorkFlowProInst);
                                // The supplier change is noted only when both the new and the old
                                // supplier can be loaded.
                                if (mSUPPLIERNEW.Select(mROLEPRICE1.SUPPLIER_ID) && mSUPPLIEROLD.Select(mROLEPRICE2S.SUPPLIER_ID))
                                {
                                    // Every note fragment starts with a full-width comma, which is
                                    // stripped from the joined text when the description is set
                                    // below.
                                    mRemark += "，供应商由" + mSUPPLIEROLD.SUPPLIER_NAME + "变更为" + mSUPPLIERNEW.SUPPLIER_NAME;
                                }
                            }
                            if (mROLEPRICE1.COMMODITY_BOXSELLPRICE != mROLEPRICE2S.COMMODITY_BOXSELLPRICE)
                                mRemark += "，商品原价由" + mROLEPRICE2S.COMMODITY_BOXSELLPRICE + "调整为" + mROLEPRICE1.COMMODITY_BOXSELLPRICE;
                            if (mROLEPRICE1.SELLTAXPRICE != mROLEPRICE2S.SELLTAXPRICE)
                                mRemark += "，零售价格由" + mROLEPRICE2S.SELLTAXPRICE + "调整为" + mROLEPRICE1.SELLTAXPRICE;
                            if (mROLEPRICE1.SELLDUTY_PARAGRAPH != mROLEPRICE2S.SELLDUTY_PARAGRAPH)
                                mRemark += "，售价税率由" + mROLEPRICE2S.SELLDUTY_PARAGRAPH + "调整为" + mROLEPRICE1.SELLDUTY_PARAGRAPH;
                            if (mROLEPRICE1.COMMODITY_BOXCOSTPRICE != mROLEPRICE2S.COMMODITY_BOXCOSTPRICE)
                                mRemark += "，商品运费由" + mROLEPRICE2S.COMMODITY_BOXCOSTPRICE + "调整为" + mROLEPRICE1.COMMODITY_BOXCOSTPRICE;
                            if (mROLEPRICE1.COSTTAXPRICE != mROLEPRICE2S.COSTTAXPRICE)
                                mRemark += "，商品成本由" + mROLEPRICE2S.COSTTAXPRICE + "调整为" + mROLEPRICE1.COSTTAXPRICE;
                            if (mROLEPRICE1.DUTY_PARAGRAPH != mROLEPRICE2S.DUTY_PARAGRAPH)
                                mRemark += "，成本税率由" + mROLEPRICE2S.DUTY_PARAGRAPH + "调整为" + mROLEPRICE1.DUTY_PARAGRAPH;
                            History.Business.ROLEPRICE mROLEPRICE2H = new History.Business.ROLEPRICE(WorkFlowProInst);
                            // The history row is built from the current storage row, so it records
                            // the values before the change.
                            mROLEPRICE2H.CopyFrom(mROLEPRICE2S, true);
                            // Length above 1 means at least one fragment was added, and
                            // Substring(1) removes its leading comma. With the single fragment
                            // "，商品原价由10调整为12" the description becomes the time, a colon and
                            // "商品原价由10调整为12".
                            if (mRemark.Length > 1)
                                mROLEPRICE2H.ROLEPRICE_DESC = DateTime.Now.ToString() + ":" + mRemark.Substring(1);
                            // A history row is inserted for every matched price, even when no
                            // field differs and the description stays unset.
                            mROLEPRICE2H.Insert();
                        }
                    }
                }
                // The storage prices of this commodity that were not matched in the loop above are
                // copied to history here; the matched ones are already there.
                WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_HISTORY.T_ROLEPRICE SELECT * " +
                            "                    FROM SELLER_STORAGE.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + mSELLERCOMMODITY.SELLERCOMMODITY_ID.ToString() + " AND NOT EXISTS(SELECT 1 " +
                            "                    FROM SELLER_RUNNING.T_ROLEPRICE B WHERE B.ROLEPRICE_ID = A.ROLEPRICE_ID AND B.SELLERCOMMODITY_ID = A.SELLERCOMMODITY_ID)");
                // Runs after the history insert above, which reads these storage rows, and before
                // the running prices are copied in, so the commodity's storage price set is fully
                // replaced.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_STORAGE.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + mSELLERCOMMODITY.SELLERCOMMODITY_ID.ToString());
                WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_ROLEPRICE SELECT * " +
                            "                    FROM SELLER_RUNNING.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + mSELLERCOMMODITY.SELLERCOMMODITY_ID.ToString());
            }
            // Skipped when no commodity was found, because an empty IN list would be invalid SQL.
            if (COMIDs != "")
                WorkFlowProInst.ExecuteNonQuery("UPDATE SELLER_STORAGE.T_SELLERCOMMODITY A SET ADDTIME = SYSDATE " +
                    "                WHERE SELLERCOMMODITY_ID IN (" + COMIDs + ")");
            // Copies this instance's list rows into storage and leaves the running copies in
            // place.
            WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_MODIFYFROMSTORAGE SELECT * " +
                "                FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
            // A storage copy of the instance record is inserted last, and true is returned only
            // when no statement has thrown.
            Storage.Business.SELLERPROINST mSELLERPROINST = new Storage.Business.SELLERPROINST(WorkFlowProInst);
            mSELLERPROINST.CopyFrom(_SELLERPROINST, true);
            mSELLERPROINST.Insert();
            return true;


        }
        /// <summary>
        /// Runs the same deletes in the same order as EndProcess and reports errors the same way,
        /// so for the same data both give the same result.
        /// </summary>
        public bool DeleteProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                // Checked inside the try so that the null case and SQL failures are both reported
                // through ErrorString.
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                //					'删除条码表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 " +
                    "                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                    "                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //					'删除价格表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 " +
                    "                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                    "                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //					'删除商品表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 " +
                    "                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                    "                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //					'删除清单表
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // The instance record is removed only after all of its list rows and the data they
                // point to are gone.
                _SELLERPROINST.Delete();
                return true;
            }
            catch (Exception eError)
            {
                ErrorString = eError.Message;
                return false;
            }
        }

    }
}
