/*
 * Handles the database side of a listing process tied to one SELLERPROINST record, which the
 * constructor supplies and all three methods share. T_MODIFYFROMSTORAGE links the process to the
 * rows it touched: each link row names a TABLE_NAME and holds the target id as text in
 * FIELD_VALUE, and every statement finds its rows through those links. PutInStorage copies the
 * linked running-schema rows and the process record into the storage schema. EndProcess and
 * DeleteProcess hard-delete the same running rows. PutInStorage reads only running tables, so it
 * finds nothing once either delete method has run.
 */
using System;
using System.Configuration;
using SuperMap.RealEstate.Seller.Running.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Business;

namespace SuperMap.RealEstate.Seller.Plugins
{
    /// <summary>
    /// 上架管理
    /// </summary>
    public class ProInst_500100
    {
        /// <summary>
        /// 卖场对象
        /// </summary>
        private SELLERPROINST _SELLERPROINST = null;
        /// <summary>
        /// 配置文件中的当前服务器分部本地编码
        /// </summary>
        protected string _SERVERPART_ID = ConfigurationManager.AppSettings["UmiformCommodity"].ToString().Split('|')[0];
        /// <summary>
        /// 卖场构造函数
        /// </summary>
        public ProInst_500100(SELLERPROINST __SELLERPROINST)
        {
            // A null record is accepted here; each method then reports that the process does not
            // exist and runs no SQL.
            _SELLERPROINST = __SELLERPROINST;
        }
        /// <summary>
        /// 流程处理完毕事件
        /// 用于物理删除信息
        /// </summary>
        /// <param name="ErrorString">错误信息</param>
        public bool EndProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            // An empty ErrorString means success; it is set first because it is an out parameter.
            ErrorString = "";
            // Any exception from the statements below becomes a false result carrying its message.
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                //先删除间接对象
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 " +
                    "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                        "B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // Price rows and barcode rows point at SELLERCOMMODITY_ID, so both are removed
                // before the commodities they belong to.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 " +
                    "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                        "B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // TO_NUMBER turns the text FIELD_VALUE into the numeric id so it can match
                // SELLERCOMMODITY_ID.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 " +
                   "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                       "B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                // Unlike the statements above, these rows are matched on their own id, through
                // links whose TABLE_NAME is 'T_RTCOMMODITY_MULTI'.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_RTCOMMODITY_MULTI A WHERE EXISTS(SELECT 1 " +
                    "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.RTCOMMODITY_MULTI_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                        "B.TABLE_NAME = 'T_RTCOMMODITY_MULTI' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //最后删除直接对象
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // The link rows and then the process record go last. Every EXISTS subquery above
                // selects through the links, so removing them earlier would leave the linked rows
                // in place.
                _SELLERPROINST.Delete();
                return true;
            }
            catch (Exception E)
            {
                // Statements that ran before the failing one are not undone by this method.
                ErrorString = E.Message;
                return false;
            }
        }
        /// <summary>
        /// 将数据转储到库存数据库中
        /// </summary>
        /// <param name="ErrorString">错误信息</param>
        public bool PutInStorage(ProInst WorkFlowProInst, out string ErrorString)
        {
            // There is no try block in this method, so a database error propagates to the caller
            // rather than being returned in ErrorString.
            ErrorString = "";

            if (_SELLERPROINST == null)
            {
                ErrorString = "当前流程不存在";
                return false;
            }
            //录入明细信息
            foreach (SELLERCOMMODITY __SELLERCOMMODITY in new SELLERCOMMODITY(WorkFlowProInst).
                FillCollection("WHERE SELLERCOMMODITY_ID IN " +
                "(SELECT FIELD_VALUE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + 
                " AND TABLE_NAME = 'T_SELLERCOMMODITY')"))
            {
                // Each commodity linked under TABLE_NAME 'T_SELLERCOMMODITY' is handled once, and
                // its barcode list is rebuilt from empty.
                string BarCodes = "";
                //写入本地库存数据库
                SuperMap.RealEstate.Seller.Storage.Business.SELLERCOMMODITY ___SELLERCOMMODITY = new Storage.Business.SELLERCOMMODITY(WorkFlowProInst);
                ___SELLERCOMMODITY.ResetProperty();
                // The storage object is filled from the running commodity. Both objects use the
                // same WorkFlowProInst.
                ___SELLERCOMMODITY.CopyFrom(__SELLERCOMMODITY, true);
                // ADDTIME is set after CopyFrom so the copy cannot overwrite it; it records the
                // time of the storage insert.
                ___SELLERCOMMODITY.ADDTIME = DateTime.Now;
                ___SELLERCOMMODITY.Insert();
                //条码
                foreach (string BarCode in __SELLERCOMMODITY.COMMODITY_BARCODE.Split(','))
                {
                    // Builds a quoted SQL list with single quotes doubled. For example, "690,69'1"
                    // gives '690','69''1'. An empty COMMODITY_BARCODE still splits into one
                    // element and gives ''.
                    BarCodes += (BarCodes == "" ? "" : ",") + "'" + BarCode.Replace("'", "''") + "'";
                }

                //更新常态自动分货商品
                try
                {
                    // The empty catch below ignores every exception from the supplier step, so a
                    // failure there never stops the storage copy.
                    UniformSend.Storage.Business.SUPPLIER __SUPPLIER = new SuperMap.RealEstate.UniformSend.Storage.Business.SUPPLIER(WorkFlowProInst);
                    // _SERVERPART_ID is the first '|'-separated part of the UmiformCommodity app
                    // setting; for example, "12|A" gives "12". If the setting is missing,
                    // constructing this class throws.
                    __SUPPLIER.AddSearchParameter("GLOBAL_SHOW", _SERVERPART_ID);
                    __SUPPLIER.AddSearchParameter("MANDATORY_SELECT", 1);
                    // Auto-allocation rows are added for this commodity only when a supplier
                    // matches both search parameters.
                    if (__SUPPLIER.Search())
                    {
                        //供应商存在，表现为常态自动分货供应商
                        UniformSend.Storage.Business.AUTOGOODSTYPE ___AUTOGOODSTYPE = new SuperMap.RealEstate.UniformSend.Storage.Business.AUTOGOODSTYPE(WorkFlowProInst);
                        // Adds one row for each HIGHWAY_STORAGE commodity whose barcode is in
                        // BarCodes, tagged with this supplier and with the three type columns
                        // null. The NOT EXISTS check skips commodities that already have such a
                        // row for this supplier, so rerunning adds no duplicates.
                        string InsertSql = "INSERT INTO UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE " +
                            "SELECT UNIFORMSEND_STORAGE.SEQ_AUTOGOODSTYPE.NEXTVAL,NULL,NULL,NULL,COMMODITY_ID," +
                                "COMMODITY_BARCODE,COMMODITY_NAME," + __SUPPLIER.SUPPLIER_ID.ToString() + " FROM HIGHWAY_STORAGE.T_COMMODITY A WHERE NOT EXISTS(SELECT 1 " +
                                "FROM UNIFORMSEND_STORAGE.T_AUTOGOODSTYPE B WHERE B.AUTOTYPE_ID IS NULL AND " +
                                "B.COMMODITYWARNING_ID IS NULL AND B.SERVERPARTSTOCK_ID IS NULL AND " +
                                "A.COMMODITY_ID = B.COMMODITY_ID AND B.SUPPLIER_ID = " + __SUPPLIER.SUPPLIER_ID.ToString() + ") AND COMMODITY_BARCODE IN (" + BarCodes + ")";
                        // The AUTOGOODSTYPE object is used only to run the statement; none of its
                        // fields are set.
                        ___AUTOGOODSTYPE.ExecuteNonQuery(InsertSql);
                    }
                }
                catch
                {
                }
            }
            //将价格、条码、商品的间接对象录入到本地数据库用于备份
            WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_ROLEPRICE SELECT * " +
                "FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B " +
                "WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND B.TABLE_NAME = 'T_SELLERCOMMODITY' AND " +
                    "B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");

            // Like the price copy before it, SELECT * requires the storage table to have the same
            // columns, in the same order, as the running table.
            WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_SELLERBARCODE SELECT * " +
                "FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B " +
                "WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND B.TABLE_NAME = 'T_SELLERCOMMODITY' AND " +
                    "B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
            // These rows are matched on their own id through 'T_RTCOMMODITY_MULTI' links, as in
            // the delete methods.
            WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_RTCOMMODITY_MULTI SELECT * " +
                "FROM SELLER_RUNNING.T_RTCOMMODITY_MULTI A WHERE EXISTS(SELECT 1 FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B " +
                "WHERE A.RTCOMMODITY_MULTI_ID = TO_NUMBER(B.FIELD_VALUE) AND B.TABLE_NAME = 'T_RTCOMMODITY_MULTI' AND " +
                    "B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
            //最后备份直接对象和父表对象
            WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_MODIFYFROMSTORAGE SELECT * " +
                "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
            //备份流程实例
            SuperMap.RealEstate.Seller.Storage.Business.SELLERPROINST __SELLERPROINST = new Storage.Business.SELLERPROINST(WorkFlowProInst);
            // The process record is copied after all its linked rows, the reverse of the delete
            // order.
            __SELLERPROINST.CopyFrom(_SELLERPROINST, true);
            __SELLERPROINST.Insert();
            // Running rows are left in place here; they remain until EndProcess or DeleteProcess
            // removes them.
            return true;
        }
        /// <summary>
        /// 删除流程之后相应的修改数据
        /// 流程废除或撤销
        /// </summary>
        /// <param name="ErrorString">错误信息</param>
        public bool DeleteProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            // DeleteProcess runs the same statements in the same order as EndProcess. Per their
            // summaries, the two differ only in when they are used.
            ErrorString = "";
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                //先删除间接对象
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 " +
                    "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                        "B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 " +
                    "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                        "B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 " +
                   "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                       "B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_RTCOMMODITY_MULTI A WHERE EXISTS(SELECT 1 " +
                    "FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.RTCOMMODITY_MULTI_ID = TO_NUMBER(B.FIELD_VALUE) AND " +
                        "B.TABLE_NAME = 'T_RTCOMMODITY_MULTI' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                //最后删除直接对象
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // As in EndProcess, the process record is deleted only after its link rows.
                _SELLERPROINST.Delete();
                return true;
            }
            catch (Exception E)
            {
                // Statements that already succeeded are not rolled back by this method.
                ErrorString = E.Message;
                return false;
            }
        }

    }
}
